/*
 * A mobile form plugin for adding a work plan. After the base handler runs, the clicked button's
 * key is upper-cased and compared with FBTNSAVE. A save click reads the begin date, end date and
 * content fields from the model and writes each one to the debug log under one category. Clicks on
 * other buttons get only the base handling.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.PlugIn;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 添加工作计划插件
    /// </summary>
    [Description(description: "添加工作计划插件")]
    public class MobileWorkPlanEdit : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            // Upper-casing makes the comparison ignore case, so a key of FBtnSave also matches.
            switch (e.Key.ToUpper())
            {
                case "FBTNSAVE":
                    this.SavePlan();
                    break;
            }
        }

        private void SavePlan()
        {
            // GetValue returns object, and the code below allows for a field that comes back null.
            var beginDate = this.View.Model.GetValue("FBeginDate");
            var endDate = this.View.Model.GetValue("FEndDate");
            var content = this.View.Model.GetValue("FContent");
            // A null value is logged as the literal text isnull, so ToString is never called on
            // null.
            Logger.Debug("DemoMobilePlugIn", message: $"beginData:{(beginDate == null ? "isnull" : beginDate.ToString())}");
            Logger.Debug("DemoMobilePlugIn", message: $"endDate:{(endDate == null ? "isnull" : endDate.ToString())}");
            Logger.Debug("DemoMobilePlugIn", message: $"content:{(content == null ? "isnull" : content.ToString())}");
        }
    }
}
