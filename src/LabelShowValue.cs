/*
 * Mobile form plugin that writes fixed text into the FLabel_show field once the form's data has
 * loaded.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("标签显示测试插件")]
    public class LabelShowValue:AbstractMobilePlugin
    {
        public override void AfterLoadData(EventArgs e)
        {
            View.Model.SetValue("FLabel_show", "5555");
            // Redraws the view so the value just set appears on screen.
            View.UpdateView();
        }
    }
}
