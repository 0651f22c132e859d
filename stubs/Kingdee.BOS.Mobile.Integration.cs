// Stand-in for the host platform (not the real thing): the mobile integration services (message
// sending, configuration checks, mobile data centres) and the licence strategy the host hands in.
// Calls go into the log; answers come from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Mobile.DataEnties;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Mobile.ServiceHelper
{
    public static class ToolsServiceHelper
    {
        /// <summary>Runs the checks of a check page: each item's result (and the form to open for it) comes from ConfigCheck rows (Key, Result, Path); an item with no row passes.</summary>
        public static DynamicObject ConfigCheck(Context ctx, DynamicObject data)
        {
            Host.Write("configcheck " + data["CheckClassName"]);
            foreach (var item in (data["CheckItems"] as DynamicObjectCollection) ?? new DynamicObjectCollection())
            {
                var answer = Host.Current.Store.Rows("ConfigCheck").FirstOrDefault(r => Store.Same(r["Key"], item["Key"]));
                item["Result"] = answer == null || Convert.ToBoolean(answer["Result"]);
                if (answer?["Path"] != null) item["Path"] = answer["Path"];
            }
            return data;
        }
    }

    public static class DingDingServiceHelper
    {
        /// <summary>Sends a work message; the answer is the DingDing row of method AsyncSend and the message's CloudAppId.</summary>
        public static MobileResponse AsyncSend(Context ctx, MobileMessage message)
        {
            Host.Write("dingding AsyncSend " + Host.ToJson(message));
            var row = Answer("AsyncSend", "CloudAppId", message.CloudAppId);
            return new MobileResponse { Errcode = Convert.ToInt32(row?["Errcode"] ?? 0), Errmsg = Convert.ToString(row?["Errmsg"]) };
        }

        public static string GetSendProgress(Context ctx, string agentId, long taskId) => Query("GetSendProgress", agentId, taskId);

        public static string GetSendResult(Context ctx, string agentId, long taskId) => Query("GetSendResult", agentId, taskId);

        private static string Query(string method, string agentId, long taskId)
        {
            Host.Write("dingding " + method + " " + agentId + " " + taskId);
            var row = Answer(method, "AgentId", agentId, "TaskId", taskId);
            return Convert.ToString(row?["Answer"]);
        }

        /// <summary>The DingDing row (Method, keys..., answer) of a call.</summary>
        private static DynamicObject Answer(string method, params object[] keys)
            => Host.Current.Store.Rows("DingDing").FirstOrDefault(r => Convert.ToString(r["Method"]) == method
                && Enumerable.Range(0, keys.Length / 2).All(i => Store.Same(r[(string)keys[2 * i]], keys[2 * i + 1])));
    }

    public static class YunZhiJiaServiceHelper
    {
        /// <summary>Makes a data centre the mobile data centre: the MOB_MobileDataCenter rows (Id, Name).</summary>
        public static void SetMobileDataCenter(Context ctx, string dbId, string name)
        {
            Host.Write("yunzhijia SetMobileDataCenter " + dbId);
            var rows = Host.Current.Store.Rows("MOB_MobileDataCenter");
            rows.Clear();
            rows.Add(new DynamicObject { ["Id"] = dbId, ["Name"] = ctx.DataCenterName });
        }
    }
}

namespace Kingdee.BOS.Mobile.DataEnties
{
    public class MobileMessage
    {
        public int CloudAppId { get; set; }
        public List<string> Users { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string MessageUrl { get; set; }
        public string PicUrl { get; set; }
    }

    public class MobileResponse
    {
        public int Errcode { get; set; }
        public string Errmsg { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Provider
{
    public static class DataCenterService
    {
        /// <summary>The data centres enabled for mobile use: MOB_MobileDataCenter rows (Id, Name).</summary>
        public static List<DataCenter> GetMobileDataCenterList(string filter)
            => Host.Current.Store.Rows("MOB_MobileDataCenter").Select(r => new DataCenter { Id = Convert.ToString(r["Id"]), Name = Convert.ToString(r["Name"]) }).ToList();
    }
}

namespace Kingdee.BOS.DataCenterInfo
{
    public class DataCenter
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Kingdee.BOS.BusinessEntity.Mobile
{
    /// <summary>What the host decided about the mobile licence, handed to the tip form by its opener.</summary>
    public class MobileLicenseStrategy
    {
        public string Tips { get; set; }
        public string Url { get; set; }
    }
}
