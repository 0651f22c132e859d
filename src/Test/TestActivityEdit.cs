/*
 * Test plug-in for a mobile bill form. Once model data exists, it enables the FText and FButton
 * controls both through a disabled custom property and through SetEnabled, and any button click
 * shows FText's current value. The bind and load overrides only call their base versions.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("活动测试插件")]
    public class TestActivityEdit : AbstractMobileBillPlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
        }

        public override void LoadData(LoadDataEventArgs e)
        {
            base.LoadData(e);
        }

        public override void AfterCreateModelData(EventArgs e)
        {
            View.GetControl("FText").SetCustomPropertyValue("disabled", false);
            View.GetControl("FText").SetEnabled("ftext", true);
            View.GetControl("FButton").SetEnabled("fbutton", true);
            View.GetControl("FButton").SetCustomPropertyValue("disabled", false);
          
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            object text = View.Model.GetValue("FText");
            // A null value is shown as the text NULL instead of calling ToString on it.
            View.ShowMessage(text == null ? "NULL" : text.ToString());
        }
    }
}
