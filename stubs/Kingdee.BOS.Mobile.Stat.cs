// Stand-in for the host platform's workflow statistics (not the real thing): costs in minutes are read
// from the store's finished processes (WF_ProcInst: Name, Cost, FinishTime) and tasks (WF_Assign:
// UserName, Cost, Client "Mob" or "Cloud", FinishTime) of the period, counted back from today by the
// machine's clock.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Mobile.Stat;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Mobile.Stat
{
    /// <summary>The period of a statistic: today, the last 7 days or the last 30 days.</summary>
    public enum StatTimeType
    {
        day,
        week,
        month,
    }

    /// <summary>Which tasks count: PC every client, Mob the mobile client, Cloud the PC (web) client.</summary>
    public enum StatClientType
    {
        PC,
        Mob,
        Cloud,
    }

    public class WorkFlowStat
    {
        public decimal ProcAvgCost { get; set; }
        public decimal AssignAvgCost { get; set; }
        public decimal MobAvgCost { get; set; }
        public decimal PCAvgCost { get; set; }
        public int AllHandleTime { get; set; }
        public int MobHandleTime { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.ServiceHelper
{
    public static class WorkFlowStatServiceHelper
    {
        /// <summary>Average costs of the period's processes and tasks, and how many tasks were handled (all, on the mobile client).</summary>
        public static WorkFlowStat GetWorkFlowStat(Context ctx, StatTimeType timeType)
        {
            var procs = Rows("WF_ProcInst", timeType);
            var tasks = Rows("WF_Assign", timeType);
            var mob = tasks.Where(r => IsClient(r, StatClientType.Mob)).ToList();
            return new WorkFlowStat
            {
                ProcAvgCost = Average(procs),
                AssignAvgCost = Average(tasks),
                MobAvgCost = Average(mob),
                PCAvgCost = Average(tasks.Where(r => IsClient(r, StatClientType.Cloud)).ToList()),
                AllHandleTime = tasks.Count,
                MobHandleTime = mob.Count,
            };
        }

        /// <summary>The costliest processes of the period, costliest first: rows of (name, cost).</summary>
        public static DynamicObjectCollection GetMaxCostProcs(Context ctx, StatTimeType timeType, int count)
            => Top(Rows("WF_ProcInst", timeType), "Name", count);

        /// <summary>The costliest tasks of the period on a client, costliest first: rows of (user name, cost).</summary>
        public static DynamicObjectCollection GetMaxCostUsers(Context ctx, StatTimeType timeType, StatClientType clientType, int count)
            => Top(Rows("WF_Assign", timeType).Where(r => IsClient(r, clientType)).ToList(), "UserName", count);

        private static List<DynamicObject> Rows(string table, StatTimeType timeType)
        {
            var since = DateTime.Today.AddDays(timeType == StatTimeType.day ? 0 : timeType == StatTimeType.week ? -6 : -29);
            return Host.Current.Store.Rows(table).Where(r => Convert.ToDateTime(r["FinishTime"]) >= since).ToList();
        }

        private static bool IsClient(DynamicObject row, StatClientType clientType)
            => clientType == StatClientType.PC || string.Equals(Convert.ToString(row["Client"]), clientType.ToString(), StringComparison.OrdinalIgnoreCase);

        private static decimal Average(List<DynamicObject> rows) => rows.Count == 0 ? 0 : rows.Average(r => Convert.ToDecimal(r["Cost"]));

        private static DynamicObjectCollection Top(List<DynamicObject> rows, string nameField, int count)
        {
            var type = new DynamicObjectType("WorkFlowStat") { PrimaryKeyName = "Name" };
            type.RegisterSimpleProperty("Name", typeof(string));
            type.RegisterSimpleProperty("Cost", typeof(decimal));
            var result = new DynamicObjectCollection(type);
            foreach (var r in rows.OrderByDescending(r => Convert.ToDecimal(r["Cost"])).Take(count))
                result.Add(new DynamicObject(type) { ["Name"] = r[nameField], ["Cost"] = r["Cost"] });
            return result;
        }
    }
}
