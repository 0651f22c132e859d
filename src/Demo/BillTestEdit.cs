/*
 * Bill form plug-in that shows the same fixed warning whenever a field value changes or any button
 * is clicked, without reading the event arguments.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class BillTestEdit : AbstractBillPlugIn
    {
        public override void DataChanged(DataChangedEventArgs e)
        {
            this.View.ShowWarnningMessage("警告框测试。");
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            this.View.ShowWarnningMessage("警告框测试。");
        }
    }
}
