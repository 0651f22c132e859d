/*
 * Mobile bill plug-in that edits the rows of an entry through a proxy entity, with each button
 * mapped to adding a row, deleting a row or redrawing. AddRow and DelRow look up the proxy entity
 * on every call to reach its source entry entity. They change rows in the underlying bill model,
 * then refresh both the bill view of that source entry and the mobile view of the proxy entity so
 * the two show the same rows.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Report.PlugIn.Args;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class BillEditDemoEdit : AbstractMobileBillPlugin
    {

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FNewRow"))
            {
                AddRow();
                return;
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FDelRow"))
            {
                // Always targets the first row; DelRow returns early when the entry has no rows.
                DelRow(0);
                return;
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FEditRow"))
            {
                this.View.UpdateView("FMobileProxyEntryEntity");  
            }
        }
        private void AddRow()
        {
            var entity = ((MobileProxyEntryEntity)this.View.BusinessInfo.GetEntity("FMobileProxyEntryEntity")).SourceEntryEntity;
            View.BillModel.CreateNewEntryRow(entity.Key);

            // Both views are refreshed: the bill view for the source entry it changed, and the
            // mobile view for the proxy entity that displays it.
            View.BillView.UpdateView(entity.Key);
            View.UpdateView("FMobileProxyEntryEntity");  
        }

        private void DelRow(int row)
        {
            var entity = ((MobileProxyEntryEntity)this.View.BusinessInfo.GetEntity("FMobileProxyEntryEntity")).SourceEntryEntity;
            var rowCount = View.BillModel.GetEntryRowCount(entity.Key);
            // Guard so a delete on an empty entry does nothing instead of asking the model to
            // remove a row that does not exist.
            if (rowCount == 0) { return; }
            View.BillModel.DeleteEntryRow(entity.Key, row);

            View.BillView.UpdateView(entity.Key);
            View.UpdateView("FMobileProxyEntryEntity");  
        }
    }

}
