/*
 * Lists every form group from the business data service. The group the user double-clicks is
 * returned to the parent view as a selected row.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.ComponentModel;
using System.Data;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 分组选择表单插件
    /// </summary>
    [Description("移动分组选择表单插件")]
    public class MobileFormGroupSelect : AbstractMobilePlugin
    {

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            var dt = Kingdee.BOS.ServiceHelper.BusinessDataServiceHelper.GetFormGroups(base.Context);
            foreach (DataRow row in dt)
            {
                int idx = this.Model.GetEntryRowCount("FMobileListViewEntity");
                this.Model.CreateNewEntryRow("FMobileListViewEntity");
                this.Model.SetValue("FKey", row["FID"], idx);
                // Each row stores the group's FID as its key and shows number and name as
                // "Number(Name)". For example, number 01 and name Sales show as 01(Sales).
                this.Model.SetValue("FName", string.Format("{0}({1})", row["FNumber"], row["FName"]), idx);
            }

            // All rows are added first, and then the list is refreshed once.
            this.View.UpdateView("FMobileListViewEntity");
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            // The list row is one-based, so e.Row - 1 picks the model row. If there is no row at
            // that index, nothing is returned and the view stays open.
            DynamicObject entryRow = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity("FMobileListViewEntity"), e.Row - 1);
            if (entryRow != null)
            {
                ListSelectedRowCollection rows = new ListSelectedRowCollection();
                rows.Add(new ListSelectedRow(entryRow["Key"].ToString(), string.Empty, e.Row, this.View.BusinessInfo.GetForm().Id));
                FormResult result = new FormResult(rows);
                this.View.ReturnToParentWindow(result);
                this.View.Close();
            }
        }
    }
}
