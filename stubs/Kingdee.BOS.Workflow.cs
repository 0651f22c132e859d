// Stand-in for the host platform's workflow layer (not the real thing): its enums, the user's
// workflow settings and the assignment lookup, read from the in-memory store.
using System;
using System.Linq;
using HostStandIn;

namespace Kingdee.BOS.Workflow.Models
{
    public static class EnumStatus
    {
        /// <summary>What a contact is picked for; the history of picks is kept per type.</summary>
        public enum UserSelectType
        {
            Default,
            All,
            Approval,
            Sign,
            Forward,
            Notification,
        }

        /// <summary>How the drawing page of a hand-written signature is laid out.</summary>
        public enum MobileSignDirection
        {
            Horizontal,
            Vertical,
        }
    }
}

namespace Kingdee.BOS.Workflow.Models.Mobile
{
    public class MobileWfUserSettingModel
    {
        /// <summary>Whether the history of picked users is kept per bill type.</summary>
        public bool IsUserHistoryByBill { get; set; }
    }
}

namespace Kingdee.BOS.Workflow.ServiceHelper
{
    using Kingdee.BOS.Workflow.Models.Mobile;

    public static class MobileServiceHelper
    {
        /// <summary>The user's workflow settings: WF_UserSetting row (UserId, IsUserHistoryByBill), or null.</summary>
        public static MobileWfUserSettingModel LoadWorkflowUserSettings(Context ctx, long userId)
        {
            var row = Host.Current.Store.Rows("WF_UserSetting").FirstOrDefault(r => Convert.ToInt64(r["UserId"]) == userId);
            return row == null ? null : new MobileWfUserSettingModel { IsUserHistoryByBill = Convert.ToBoolean(row["IsUserHistoryByBill"] ?? false) };
        }
    }

    public static class BOSWorkflowServiceHelper
    {
        /// <summary>The object type (form id) of a workflow assignment: WF_Assign row (Id, ObjectTypeId).</summary>
        public static string GetObjectTypeIdByAssignId(Context ctx, string assignId)
            => Convert.ToString(Host.Current.Store.Find("WF_Assign", assignId)?["ObjectTypeId"]);
    }
}
