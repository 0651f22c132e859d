/*
 * Builds the mobile main menu from a query of object types and opens the chosen type when a row is
 * double-clicked. After binding, FillData fills two collections side by side: listItem for the
 * list view, and dctFormOpenParam mapping each type id to its sub-type. EntityRowDoubleClick reads
 * both to decide whether to open a form or a list. A toolbar button with menu id TBSALE opens
 * another console form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 移动平台主功能菜单插件
    /// </summary>
    [Description("移动平台主功能菜单插件")]
    public class MobileConsole_ListItemEdit : AbstractMobilePlugin
    {
        // 控件数据集合
        private List<ListViewGroupItem> listItem = new List<ListViewGroupItem>();
        // 表单打开类型参数
        private Dictionary<string, string> dctFormOpenParam = new Dictionary<string, string>();

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            this.FillData();
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            if (listItem.Count > 0)
            {
                // e.Row indexes listItem directly; this works because FillData hands this same
                // list, in the same order, to the list view.
                ListViewGroupItem keyValue = listItem[e.Row];
                if (dctFormOpenParam.ContainsKey(keyValue.id))
                {
                    // The sub-type read in FillData decides how the type opens: "1400" shows it as
                    // a single form, "1401" as a list tied to this page through ParentPageId, and
                    // any other value does nothing.
                    switch (dctFormOpenParam[keyValue.id])
                    {
                        case "1400":
                            MobileShowParameter param = new MobileShowParameter();
                            param.FormId = keyValue.id;
                            View.ShowForm(param);
                            return;
                        case "1401":
                            MobileListShowParameter param1 = new MobileListShowParameter();
                            param1.FormId = keyValue.id;
                            param1.ParentPageId = this.View.PageId;
                            this.View.ShowForm(param1);
                            return;
                        default:
                            break;
                    }
                }
            }
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            MobileShowParameter showParameter = new MobileShowParameter();
            // The menu id is upper-cased, so TBSALE matches in any case; the event is marked
            // cancelled after the form opens, and every click still reaches the base toolbar
            // handler.
            switch (e.MenuId.ToUpperInvariant())
            {
                case "TBSALE":
                    {
                        showParameter.FormId = "Sal_MobileConsole";
                        this.View.ShowForm(showParameter);
                        e.Cancel = true;
                        break;
                    }
            }
            base.ToolBarItemClick(e);
        }

        // 填充页面数据
        private void FillData()
        {
            //获取可用的业务类型
            var qbf = new QueryBuilderParemeter()
            {
                FormId = "BOS_ObjectType",
                SelectItems = SelectorItemInfo.CreateItems("FId,FName,FModelTypeSubId"),
                FilterClauseWihtKey = string.Format("FModelTypeId = {0} And FDevType <>2 and fistemplate = 0 ", "1400")
            };
            // The filter keeps types with FModelTypeId 1400, FDevType other than 2 and fistemplate
            // 0, and returns each one's id, name and sub-type.
            DynamicObjectCollection lstData
                = QueryServiceHelper.GetDynamicObjectCollection(this.View.Context, qbf, null);
            // Both collections are rebuilt on each fill, so binding again replaces the menu rather
            // than adding to it.
            dctFormOpenParam = new Dictionary<string, string>();
            listItem = new List<ListViewGroupItem>();
            for (int i = 0; i < lstData.Count; i++)
            {
                DynamicObject dyData = lstData[i];
                listItem.Add(new ListViewGroupItem()
                {
                    id = dyData["FId"].ToString(),
                    text = dyData["FName"].ToString(),
                    icon = ""
                });

                // The id is the dictionary key, so a repeated FId in the query result would make
                // Add throw.
                dctFormOpenParam.Add(dyData["FId"].ToString(), dyData["FModelTypeSubId"].ToString());
            }

            var lvMainCTL = this.View.GetControl<ListView>("FListViewMain");
            lvMainCTL.SetItems(this.listItem);
        }
    }
}
