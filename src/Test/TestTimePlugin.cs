/*
 * Sets the FTimePicker field to 22:30:00 on the current local date when the form is bound and
 * again after any button click. Each click therefore resets whatever time the user picked.
 */
using System;
using Kingdee.BOS.Mobile.PlugIn;
namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    public class TestTimePlugin : AbstractMobilePlugin
    {
        public override void AfterButtonClick(Core.DynamicForm.PlugIn.Args.AfterButtonClickEventArgs e)
        {

            base.AfterButtonClick(e);
            DateTime now = DateTime.Now;
            // Only the date parts of now survive: at 09:15 the result is 22:30 the same day.
            DateTime time = new DateTime(now.Year, now.Month, now.Day, 22, 30, 00);
            this.View.Model.SetValue("FTimePicker", time);
            this.View.UpdateView("FTimePicker");
        }
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            DateTime now = DateTime.Now;
            DateTime time = new DateTime(now.Year, now.Month, now.Day, 22, 30, 00);
            this.View.Model.SetValue("FTimePicker", time);
            this.View.UpdateView("FTimePicker");
        }
    }
}
