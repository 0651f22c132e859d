/*
 * Mobile drawing page for a new handwritten signature. On initialisation it sets the page style
 * and loads the signing HTML template. When the client sends the "addSignature" request, the
 * request value is passed as a string to ReturnSignature. Both steps are virtual, so a subclass
 * can change the template or the return.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{	
    [HotUpdate]
    [Description("移动通用添加手写签名")]
    public class MobCAddHandwrittenSignEdit : AbstractMobilePlugin
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            LoadHtmlTemplate();
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);
            switch (e.Key)
            {
                case "addSignature":
                    {
                        ReturnSignature(Convert.ToString(e.Value));
                        break;
                    }
            }
        }

        protected virtual void LoadHtmlTemplate()
        {
            base.View.SetActivePageClassName("kd-mob-add-handwritten-sign");
            base.View.AddHtmlFragments("../mobile/template/mob/mob_addHandwrittenSign.html", "");
        }

        /// <summary>
        /// The string becomes the FormResult's ReturnData, which the opening page receives in its
        /// callback, and the page closes right after.
        /// </summary>
        protected virtual void ReturnSignature(string imgStr)
        {
            FormResult formResult = new FormResult(imgStr);
            base.View.ReturnToParentWindow(formResult);
            base.View.Close();
        }
    }
}
