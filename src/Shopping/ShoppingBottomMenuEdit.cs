/*
 * Routes the shop's bottom menu buttons to forms: FirstPage opens MOB_CommodityHome, CartPage
 * opens MOB_ShoppingCart and PersonalPage opens MOB_CommodityMine. Each uses a new
 * MobileShowParameter. Keys are compared without regard to case, checks stop at the first match,
 * and other keys do nothing.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Shopping
{
    public class ShoppingBottomMenuEdit : AbstractMobilePlugin
    {
        public override void ButtonClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            ///点击首页按钮
            if (StringUtils.EqualsIgnoreCase(e.Key, "FirstPage"))
            {///跳转到商品主页
                var para = new MobileShowParameter();
                para.FormId = "MOB_CommodityHome";
                View.ShowForm(para);
                // Returning stops the remaining key checks once a form has been opened.
                return;
            }
            ///点击购物车图标，跳转购物车页面
            if (StringUtils.EqualsIgnoreCase(e.Key, "CartPage"))
            {///跳转到购物车页面
                var para = new MobileShowParameter();
                para.FormId = "MOB_ShoppingCart";
                View.ShowForm(para);
                return;
            }
            ///点击人的图标，跳转我的页面，这里打开的页面，其实是首页查看个人中心的界面
            if (StringUtils.EqualsIgnoreCase(e.Key, "PersonalPage"))
            {
                var para = new MobileShowParameter();
                ///跳转到我的主页
                para.FormId = "MOB_CommodityMine";
                View.ShowForm(para);
              
            }
        }
    }
}
