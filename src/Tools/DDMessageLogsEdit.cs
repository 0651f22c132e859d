/*
 * Lets a user query the delivery state of a sent DingDing message. Each of the two buttons reads
 * the agent id and task id from the log record, passes them to DingDingServiceHelper's progress or
 * result call, and writes the returned text into FQueryResult.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    /// <summary>
    /// 钉钉消息日志插件
    /// </summary>
    public class DDMessageLogsEdit : AbstractBillPlugIn
    {
        /// <summary>
        /// 按钮单击事件
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FGetSendProgress"))
            {
                //钉钉应用ID
                string agentid = this.Model.GetValue("FAgentId").ToString();
                // Convert.ToInt64 turns a null FTaskId into 0, so the query is still sent, with
                // task id 0.
                long taskId = Convert.ToInt64(this.Model.GetValue("FTaskId"));
                string result = DingDingServiceHelper.GetSendProgress(this.Context, agentid, taskId);
                this.Model.SetValue("FQueryResult", result);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FGetSendResult"))
            {
                //钉钉应用ID
                string agentid = this.Model.GetValue("FAgentId").ToString();
                long taskId = Convert.ToInt64(this.Model.GetValue("FTaskId"));
                string result = DingDingServiceHelper.GetSendResult(this.Context, agentid, taskId);
                this.Model.SetValue("FQueryResult", result);
            }
        }
    }
}
