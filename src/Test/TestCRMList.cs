/*
 * Mobile list plug-in that narrows the list's isolation organizations to one fixed id while the
 * filter parameters are prepared.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    using System.Collections.Generic;
    using Kingdee.BOS.Core.Bill.PlugIn;
    using Kingdee.BOS.Core.List.PlugIn;
    using Kingdee.BOS.Core.List.PlugIn.Args;
    using Kingdee.BOS.Mobile.Metadata.ControlElement;
    using Kingdee.BOS.Core.Bill;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
    using Kingdee.BOS.Core.List;


    public class TestCrmList : AbstractMobileListPlugin
    {
        public TestCrmList():base()
        {

        }

        /// <summary>
        /// 此刻用于设置隔离组织列表
        /// </summary>
        /// <param name="e"></param>
        public override void PrepareFilterParameter(FilterArgs e)
        {
            base.PrepareFilterParameter(e);
            List<long> orgList = new List<long>();
            // The base preparation runs first, and the one-id list then replaces any
            // IsolationOrgList already on the open parameter rather than adding to it.
            orgList.Add(10004);
            this.View.OpenParameter.FilterParameter.IsolationOrgList = orgList;
        }


    }
}
