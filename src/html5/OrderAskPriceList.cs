/*
 * Colours the title bar of each row in a mobile list of pending inquiry bills according to the
 * row's fidentityid value. The other two overrides only call the base class.
 */
using Kingdee.BOS.Resource;
using System;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using System.ComponentModel;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Mobile.Metadata;
namespace Kingdee.BOS.Mobile.FormPlugIns.html5
{
	/// <summary>
	/// 待处理询价单插件
	/// </summary>
	[Description("待处理询价单插件")]
    public class OrderAskPriceList : AbstractMobileListPlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
        }

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

        }
        public override void OnFormatRowConditions(ListFormatConditionArgs args)
        {
            base.OnFormatRowConditions(args);
            var currentObj = ((DynamicObjectDataRow)args.DataRow).DynamicObject;
            // Convert.ToInt32 turns a null fidentityid into 0, and the cast on the row throws if
            // it is not a DynamicObjectDataRow.
            int StateKey = Convert.ToInt32(currentObj["fidentityid"]);
            if (StateKey == 1)
            {
                //已下单（由待处理转为已处理），状态变为已响应
                args.FormatConditions.Add(new MobileFormatCondition() { Key = "FFlowLayout_Title", BackColor = "255,33,255,255" });
            }
            else
            {
                // Every value other than 1, including 0 from a null field, gets this second title
                // colour.
                args.FormatConditions.Add(new MobileFormatCondition() { Key = "FFlowLayout_Title", BackColor = "255,32,167,255" });
            }

        }
    }
}
