/*
 * Routes menu button clicks on this mobile page to one of three forms, chosen by the button key,
 * each opened with only its form id set.
 */
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Mobile.FormPlugIns.Mall
{
    public class CommodityMobPlugin : AbstractMobilePlugin
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // Keys are compared ignoring case, so FMENU1 also matches; the keys differ, so at most
            // one form opens per click, and any other key opens nothing.
            if (StringUtils.EqualsIgnoreCase(e.Key,"Fmenu1"))
            {
                MobileShowParameter param = new MobileShowParameter();
                param.FormId = "MOB_CommodityHome";
                this.View.ShowForm(param);
            }
            if (StringUtils.EqualsIgnoreCase(e.Key,"Fmenu2"))
            {
                MobileShowParameter param = new MobileShowParameter();
                param.FormId = "MOB_ShoppingCart";
                this.View.ShowForm(param);
            }
            if (StringUtils.EqualsIgnoreCase(e.Key,"Fmenu3"))
            {
                MobileShowParameter param = new MobileShowParameter();
                param.FormId = "MOB_CommodityMine";
                this.View.ShowForm(param);
            }
        }
    }
}
