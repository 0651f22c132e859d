/*
 * Lets the user pick an export format from a list of id/text pairs, which the opener passes in as
 * the TypeList custom parameter. AfterBindData adds one FTypes row per pair and sets the title.
 * Double-clicking a row returns that row's FTypeId to the parent window and closes the form.
 * FClose closes the form without returning a value.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.PlugIn;
using System.ComponentModel;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    [Description("移动套打导出格式选择插件"), HotUpdate]
    public class MobPrintType : AbstractMobilePlugin
    {
        List<KeyValuePair<string, string>> _types;

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // A missing TypeList, or one of another type, stops the form at initialise, before
            // AfterBindData would iterate it.
            _types = e.Paramter.GetCustomParameter("TypeList") as List<KeyValuePair<string, string>>;
            if (_types == null)
            {
                throw new ArgumentNullException("TypeList");
            }
        }
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FClose"))
            {
                this.View.Close();
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // The row at e.Row - 1 is read, so a double-click reported as row 1 returns the first
            // pair's key.
            var id = Convert.ToString(this.View.Model.GetValue("FTypeId", e.Row - 1));
            this.View.ReturnToParentWindow(id);
            this.View.Close();
        }
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            int row = 0;
            // row counts the rows created here and assumes FTypes starts empty, so pair n fills
            // row n-1.
            foreach (var item in _types)
            {
                this.View.Model.CreateNewEntryRow("FTypes");
                this.View.Model.SetValue("FTypeText", item.Value, row);
                this.View.Model.SetValue("FTypeId", item.Key, row);
                row++;
            }
            this.View.UpdateView("FTypes");
            this.Model.SetValue("FTitle", ResManager.LoadKDString("请选择导出格式", "00215424030050383", SubSystemType.BOS));
            this.View.UpdateView("FTitle");
        }
    }
}
