/*
 * Opens the MOB_CommodityOrder mobile form after every button click on this page; the button key
 * is never checked, so any button leads there.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Mall
{
    public class CommodityHomePlugin : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            MobileShowParameter param = new MobileShowParameter();
            param.FormId = "MOB_CommodityOrder";
            this.View.ShowForm(param);

        }
    }
}
