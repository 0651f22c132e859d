/*
 * Any button click on this mobile form hands a FormResult holding "OK" back to the parent window
 * and then closes the form.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class TestMobileFormEdit : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {

            View.ReturnToParentWindow(new FormResult("OK"));
            View.Close();
        }
    }
}
