/*
 * Any button click looks up workflow instance ids in t_wf_pibimap. If at least one row comes back,
 * it shows the workflow routing path of the first returned instance under a localized title.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("审批路线测试插件")]
    public class TestShowWorkflowPath : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            DynamicObjectCollection procInstRows = DBServiceHelper.ExecuteDynamicObject(this.Context, "select FPROCINSTID from t_wf_pibimap");
            // With no rows the click does nothing. The query has no ORDER BY, so which row comes
            // first depends on the database.
            if (procInstRows.Count > 0)
            {
                //默认
                string Id = "3f938e5d-648a-4262-9ead-1304593bbeb3";
                Id = procInstRows[0]["FPROCINSTID"].ToString();
                string title = Resource.ResManager.LoadKDString("审批路线测试", "0021004030025488", SubSystemType.FAP, new object[0]);

                this.View.ShowWorkflowRouterPath(Id, title);
            }
        }
    }
}
