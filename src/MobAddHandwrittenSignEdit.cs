/*
 * Shows a handwritten-signature page in a horizontal or vertical layout, chosen from the
 * "SignDirection" open parameter. When the mobile client sends an "addSignature" request, the
 * value is handed back to the parent form and this form closes.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Kingdee.BOS.Util.HotUpdate]
    [Description("移动添加手写签名")]
    public class MobAddHandwrittenSignEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// True only when "SignDirection" equals the name of the Vertical enum member; a missing
        /// parameter becomes an empty string and gives false.
        /// </summary>
        private bool _isVert;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            string territory = Convert.ToString(e.Paramter.GetCustomParameter("SignDirection"));
            _isVert = territory == Workflow.Models.EnumStatus.MobileSignDirection.Vertical.ToString();
            // Runs after _isVert is set, because the template's page class depends on it.
            LoadHtmlTemplate();
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);
            switch (e.Key)
            {
                // Any other request key is ignored.
                case "addSignature":
                    ReturnSignature(Convert.ToString(e.Value));
                    break;
            }
        }

        /// <summary>
        /// 加载Html模板
        /// </summary>
        protected virtual void LoadHtmlTemplate()
        {
            string className = _isVert ? "kd-mob-add-handwritten-sign-vert" : "kd-mob-add-handwritten-sign";
            View.SetActivePageClassName(className);
            View.AddHtmlFragments("../mobile/template/mob/mob_addHandwrittenSign.html", "");
        }


        /// <summary>
        /// 返回手签
        /// </summary>
        protected virtual void ReturnSignature(string imgStr)
        {
            FormResult result = new FormResult(imgStr);
            View.ReturnToParentWindow(result);  
            // Closes only after the result has been handed to the parent window.
            View.Close();
        }
    }
}
