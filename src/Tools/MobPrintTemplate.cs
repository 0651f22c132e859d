/*
 * Shows a mobile picker of print templates supplied by the caller and returns the chosen one.
 * OnInitialize takes the TemplateList custom parameter, a list of id and display-text pairs.
 * AfterBindData fills one grid row per pair and sets a localized title. Double-clicking a row
 * returns that row's template id to the parent window and closes the picker, while FClose closes
 * it without returning a value.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    [Description("移动套打模板选择插件")]
    public class MobPrintTemplate : AbstractMobilePlugin
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The as cast yields null both for a missing parameter and for a value of another
            // type, and either case ends in the exception below.
            this._templates = (e.Paramter.GetCustomParameter("TemplateList") as List<KeyValuePair<string, string>>);
            if (this._templates == null)
            {
                throw new ArgumentNullException("TemplateList");
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FClose"))
            {
                base.View.Close();
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            string templateId = Convert.ToString(this.View.Model.GetValue("FTemplateId", e.Row - 1));
            base.View.ReturnToParentWindow(templateId);
            base.View.Close();
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            int row = 0;
            // One entry row is created per template in list order, so row matches the new row's
            // index; an empty list leaves the grid empty.
            foreach (KeyValuePair<string, string> template in this._templates)
            {
                this.View.Model.CreateNewEntryRow("FTemplates");
                this.View.Model.SetValue("FTemplateText", template.Value, row);
                this.View.Model.SetValue("FTemplateId", template.Key, row);
                row++;
            }
            this.View.UpdateView("FTemplates");
            this.Model.SetValue("FTitle", ResManager.LoadKDString("请选择套打模板", "00215424030045641", SubSystemType.BOS));
            base.View.UpdateView("FTitle");
        }

        /// <summary>
        /// Assigned in OnInitialize and read in AfterBindData; initialization throws rather than
        /// leaving it null.
        /// </summary>
        private List<KeyValuePair<string, string>> _templates;
    }
}
