/*
 * Demo plugin for a pending-order list. On new data it builds an ExpandableListViewData with three
 * order group rows and seven item child rows, then sets it on FExpandableListView together with
 * one color format condition per row. Double-clicking a group row opens an order detail form, and
 * the OK button reads the current group and child row selections from the view.
 */
using Kingdee.BOS.Business.PlugIn.Args;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("待处理订单列表插件")]
    public class TestPendingOrderListEdit: AbstractMobilePlugin
    {
        public override void CreateNewData(BizDataEventArgs e)
        {
            base.CreateNewData(e);
            // Rows are created with CreateNewExpandableListItem(a, b) and filled with
            // SetValue(field, value, a, b) using the same pair. In these calls a group row is (g,
            // -1), and a child row pairs a running child number from 1 to 7 with the number of the
            // group it belongs to.
            Core.Metadata.ExpandableListViewData expandableListView = new Core.Metadata.ExpandableListViewData();
            List<MobileFormatCondition> formatCondition = new List<MobileFormatCondition>();

            expandableListView.CreateNewExpandableListItem(1, -1);
            expandableListView.SetValue("FCustomer", "甲示例投资有限公司", 1, -1);
            expandableListView.SetValue("FOrderDate", new DateTime(2014, 7, 8), 1, -1);
            expandableListView.SetValue("FAmount", "￥37,660", 1, -1);
            // Format indexes differ from creation indexes. A group row is "g,0" and a child is
            // "position within its group, g", so the child created as (5,3) is formatted as "1,3"
            // and (7,3) as "3,3".
            formatCondition.Add(new MobileFormatCondition() { Key = "FCustomer", ExpandableListViewIndex = "1,0", ForeColor = "255,0,0,0" });
            // The children of group 1 are (1,1) and (2,1), of group 2 (3,2) and (4,2), and of
            // group 3 (5,3), (6,3) and (7,3). Group rows carry customer, date and amount, and
            // child rows carry material, spec, price, quantity and unit, all as strings except the
            // date.
            expandableListView.CreateNewExpandableListItem(1, 1);
            expandableListView.SetValue("FMaterial", "40寸TCL彩色电视机", 1, 1);
            expandableListView.SetValue("FSpec", "40寸屏幕", 1, 1);
            expandableListView.SetValue("FPrice", "￥3060", 1, 1);
            expandableListView.SetValue("FQty", "10", 1, 1);
            expandableListView.SetValue("FUnit", "台", 1, 1);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "1,1", ForeColor = "255,0,0,0" });
            expandableListView.CreateNewExpandableListItem(2, 1);
            expandableListView.SetValue("FMaterial", "46寸TCL彩色电视机", 2, 1);
            expandableListView.SetValue("FSpec", "46寸屏幕", 2, 1);
            expandableListView.SetValue("FPrice", "￥3660", 2, 1);
            expandableListView.SetValue("FQty", "12", 2, 1);
            expandableListView.SetValue("FUnit", "台", 2, 1);
            // ForeColor uses two strings. Group rows 1 and 3 and each first or third child in a
            // group take "255,0,0,0", while group 2 and each second child take "255,255,0,0".
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "2,1", ForeColor = "255,255,0,0" });
            expandableListView.CreateNewExpandableListItem(2, -1);
            expandableListView.SetValue("FCustomer", "乙示例投资有限公司", 2, -1);
            expandableListView.SetValue("FOrderDate", new DateTime(2014, 9, 17), 2, -1);
            expandableListView.SetValue("FAmount", "￥55,820", 2, -1);
            formatCondition.Add(new MobileFormatCondition() { Key = "FCustomer", ExpandableListViewIndex = "2,0", ForeColor = "255,255,0,0" });
            expandableListView.CreateNewExpandableListItem(3, 2);
            expandableListView.SetValue("FMaterial", "40寸TCL彩色电视机", 3, 2);
            expandableListView.SetValue("FSpec", "40寸屏幕", 3, 2);
            expandableListView.SetValue("FPrice", "￥3060", 3, 2);
            expandableListView.SetValue("FQty", "18", 3, 2);
            expandableListView.SetValue("FUnit", "台", 3, 2);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "1,2", ForeColor = "255,0,0,0" });
            expandableListView.CreateNewExpandableListItem(4, 2);
            expandableListView.SetValue("FMaterial", "56寸TCL彩色电视机", 4, 2);
            expandableListView.SetValue("FSpec", "56寸屏幕", 4, 2);
            expandableListView.SetValue("FPrice", "￥3860", 4, 2);
            expandableListView.SetValue("FQty", "16", 4, 2);
            expandableListView.SetValue("FUnit", "台", 4, 2);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "2,2", ForeColor = "255,255,0,0" });
            expandableListView.CreateNewExpandableListItem(3, -1);
            expandableListView.SetValue("FCustomer", "丙示例有限公司", 3, -1);
            expandableListView.SetValue("FOrderDate", new DateTime(2014, 9, 28), 3, -1);
            expandableListView.SetValue("FAmount", "￥160,080", 3, -1);
            formatCondition.Add(new MobileFormatCondition() { Key = "FCustomer", ExpandableListViewIndex = "3,0", ForeColor = "255,0,0,0" });
            expandableListView.CreateNewExpandableListItem(5, 3);
            expandableListView.SetValue("FMaterial", "酷睿i5笔记本电脑", 5, 3);
            expandableListView.SetValue("FSpec", "i5/ddr3 4G/500G", 5, 3);
            expandableListView.SetValue("FPrice", "￥4060", 5, 3);
            expandableListView.SetValue("FQty", "10", 5, 3);
            expandableListView.SetValue("FUnit", "台", 5, 3);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "1,3", ForeColor = "255,0,0,0" });
            expandableListView.CreateNewExpandableListItem(6, 3);
            expandableListView.SetValue("FMaterial", "56寸TCL彩色电视机", 6, 3);
            expandableListView.SetValue("FSpec", "56寸屏幕", 6, 3);
            expandableListView.SetValue("FPrice", "￥3860", 6, 3);
            expandableListView.SetValue("FQty", "13", 6, 3);
            expandableListView.SetValue("FUnit", "台", 6, 3);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "2,3", ForeColor = "255,255,0,0" });
            expandableListView.CreateNewExpandableListItem(7, 3);
            expandableListView.SetValue("FMaterial", "高清投影机", 7, 3);
            expandableListView.SetValue("FSpec", "高清真彩", 7, 3);
            expandableListView.SetValue("FPrice", "￥13860", 7, 3);
            expandableListView.SetValue("FQty", "5", 7, 3);
            expandableListView.SetValue("FUnit", "台", 7, 3);
            formatCondition.Add(new MobileFormatCondition() { Key = "FMaterial", ExpandableListViewIndex = "3,3", ForeColor = "255,0,0,0" });
            // The data is set on the control first and the formats second, and each call looks up
            // FExpandableListView separately.
            this.View.GetControl<MobileExpandableListView>("FExpandableListView").SetValue(expandableListView);

            this.View.GetControl<MobileExpandableListView>("FExpandableListView").setFormat(formatCondition);
        }
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // Keys are compared ignoring case, and only the group-row key leads to another form.
            if (e.Key.Equals("expandablelist_grouprow", StringComparison.OrdinalIgnoreCase))
            {
                int rowIndex = e.Row;
                // Every group row opens BOS_MOB_OrderDetail as a child of this page with the same
                // fixed PKey 100001. The clicked row index is not part of the parameter.
                MobileShowParameter parameter = new MobileShowParameter();
                parameter.FormId = "BOS_MOB_OrderDetail";
                parameter.ParentPageId = this.View.PageId;
                parameter.PKey = "100001";
                this.View.ShowForm(parameter);
            }
            else if (e.Key.Equals("expandablelist_childrow", StringComparison.OrdinalIgnoreCase))
            {
                int rowIndex = e.Row;
            }
        }
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // Only the FOK button reads the selections.
            if (e.Key.Equals("FOK", StringComparison.OrdinalIgnoreCase))
            {
                List<int> lstGroupRows = new List<int>();
                // The selection maps are looked up with the control key lowercased,
                // "fexpandablelistview". Group rows and child rows come from two separate maps.
                this.View.ExpandableListSelectedGroupRows.TryGetValue("FExpandableListView".ToLower(), out lstGroupRows);
                List<int> lstChlidRows = new List<int>();
                this.View.ExpandableListSelectedChildRows.TryGetValue("FExpandableListView".ToLower(), out lstChlidRows);
            }
        }
    }
}
