/*
 * Each FBUTTON click flips isLoadForm, switches the FMobileListViewEntity list to show row
 * checkboxes, and refreshes that list so the change appears.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("测试移动列表可编辑")]
    public class TestMobileListEdit : AbstractMobilePlugin
    {
        private string fKey = "FMobileListViewEntity";
        private bool isLoadForm;

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
         
            // Upper-casing the key lets the case label match however the button key is cased.
            switch (e.Key.ToUpper())
            {
                case "FBUTTON":
                    //查看效果的话，点击一次按钮，刷新列表即可
                    isLoadForm = !isLoadForm;              
                    View.GetControl<MobileListViewControl>(this.fKey).IsShowCheckBox(true);
                    View.UpdateView(this.fKey);
                    break;
                   
            }
        }
    }
}
