// Stand-in for the host platform's CRM activity service (not the real thing): saves activities in
// the in-memory store, as rows of CRM_ACTIVITY.
using System;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.BusinessEntity.Mobile
{
    /// <summary>An activity as the mobile form hands it to the CRM service.</summary>
    public class CRMActivityInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public object ActivityType { get; set; }
        public object ActivityImportantLevel { get; set; }
        public object ActivityCustomer { get; set; }
        public int ActivityStatus { get; set; }
        public DateTime ActivityStartTime { get; set; }
        public DateTime ActivityEndTime { get; set; }
        public bool IsAlertFlat { get; set; }
        public double PreDays { get; set; }
        public int PreType { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.ServiceHelper
{
    public static class CRMMobileServiceHelper
    {
        /// <summary>Stores the activity as a CRM_ACTIVITY row (a new one gets the next id); an end before the start is refused.</summary>
        public static IOperationResult SaveCRMActivity(Context ctx, CRMActivityInfo info)
        {
            var result = new OperationResult();
            if (info.ActivityEndTime < info.ActivityStartTime)
            {
                result.IsSuccess = false;
                result.OperateResult.Add(new OperateResult { Name = info.Name, SuccessStatus = false, Message = "结束时间早于开始时间" });
                return result;
            }
            var row = new DynamicObject
            {
                ["Id"] = info.Id,
                ["FName"] = info.Name,
                ["FActivityType"] = info.ActivityType,
                ["FEssentiality"] = info.ActivityImportantLevel,
                ["FCustomer"] = info.ActivityCustomer,
                ["FStatus"] = info.ActivityStatus,
                ["FPlanStartTime"] = info.ActivityStartTime,
                ["FPlanEndTime"] = info.ActivityEndTime,
                ["FIsAlert"] = info.IsAlertFlat,
                ["FPreDays"] = info.PreDays,
                ["FPreType"] = info.PreType,
                ["FOwnerId"] = ctx.UserId,
            };
            Host.Current.Store.Save("CRM_ACTIVITY", row);
            Host.Write("saved CRM_ACTIVITY " + row[0]);
            result.SuccessDataEnity.Add(row);
            result.OperateResult.Add(new OperateResult { Name = info.Name, SuccessStatus = true });
            return result;
        }
    }
}
