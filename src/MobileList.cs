/*
 * After data binding, replaces the items of the mobile list view control with four fixed group
 * items, each with a string id, a localized caption and an icon name.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.PlugIn.Web;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using ListView = Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.ListView;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("移动列表测试插件")]
    public class MobileList : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            // The base binding runs first, so SetItems below is the last change made to the
            // control in this event.
            base.AfterBindData(e);

            ListView mobileListView = this.View.GetControl<ListView>("FMobileListViewEntity");
            List<ListViewGroupItem> items = new List<ListViewGroupItem>();
            // Each caption comes from ResManager.LoadKDString with the Chinese default text, a
            // resource id, the MOBILE subsystem and an empty format-argument array.
            items.Add(new ListViewGroupItem() { id = "01", text = ResManager.LoadKDString("订单查询", "0021179030027331",SubSystemType.MOBILE,new object[]{}), icon = "icon_orderquery" });
            items.Add(new ListViewGroupItem() { id = "13", text = ResManager.LoadKDString("未审核订单 {0}", "0021179030027332",SubSystemType.MOBILE,new object[]{}), icon = "" });
            items.Add(new ListViewGroupItem() { id = "02", text = ResManager.LoadKDString("我的客户", "0021179030027333",SubSystemType.MOBILE,new object[]{}), icon = "icon_mycustomer" });
            items.Add(new ListViewGroupItem() { id = "03", text = ResManager.LoadKDString("商品价格", "0021179030027334",SubSystemType.MOBILE,new object[]{}), icon = "icon_marprice" });
            // The list built here is passed whole to SetItems, so the control receives all four
            // items in a single call in the order they were added.
            mobileListView.SetItems(items);
        }
    }
}
