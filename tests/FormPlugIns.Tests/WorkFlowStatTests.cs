/*
 * Checks the workflow statistics page and its cost ranking against finished process and task rows
 * dated relative to today. Runner builds the fixture on each call, so the tabs' time windows
 * always take the same rows: costs are stored in minutes and shown in hours, and an optional set
 * of extra processes fills the ranking past its top eight. The statistics page writes averages and
 * a client pie per tab and opens the ranking with its current tab and stat type.
 */
using System;
using System.Linq;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Xunit;

namespace FormPlugIns.Tests
{
    public class WorkFlowStatTests
    {
        /// <summary>Finished processes and tasks today, 3, 20 and 60 days ago.</summary>
        private static Example.Runner Runner(int procs = 0)
        {
            // Each timestamp falls at 1 a.m. on the day that many days back, so it stays inside
            // that day's window.
            Func<int, string> day = ago => DateTime.Today.AddDays(-ago).AddHours(1).ToString("s");
            // Extra process Pi finished yesterday at i*60 minutes, i.e. i hours.
            var more = string.Concat(Enumerable.Range(1, procs).Select(i => ", { 'Name': 'P" + i + "', 'Cost': " + (i * 60) + ", 'FinishTime': '" + day(1) + "' }"));
            return Play.With((@"{
              'store': {
                'WF_ProcInst': [ { 'Name': '费用报销流程', 'Cost': 150, 'FinishTime': '" + day(0) + @"' }, { 'Name': '请假审批流程', 'Cost': 90, 'FinishTime': '" + day(3) + @"' },
                  { 'Name': '采购', 'Cost': 600, 'FinishTime': '" + day(20) + @"' }, { 'Name': '旧', 'Cost': 6000, 'FinishTime': '" + day(60) + "' }" + more + @" ],
                'WF_Assign': [ { 'UserName': '张三', 'Cost': 30, 'Client': 'Mob', 'FinishTime': '" + day(0) + @"' }, { 'UserName': '李四', 'Cost': 90, 'Client': 'Cloud', 'FinishTime': '" + day(0) + @"' },
                  { 'UserName': '王五', 'Cost': 45, 'Client': 'Mob', 'FinishTime': '" + day(3) + @"' } ]
              },
              'plugins': { 'MOB_WorkFlowTopCost': 'Kingdee.BOS.Mobile.FormPlugIns.Stat.WorkFlowTopCostEdit' }
            }").Replace('\'', '"'));
        }

        private static string Pie(Example.Runner runner)
            => string.Join(",", ((PieChartData)runner.Host.Top.Model.GetValue("FPieChartField")).series[0].data.Select(d => d.name + "=" + d.value));

        [Fact]
        public void WorkFlowStatShowsTheTabsAveragesInHoursAndOpensTheRanking()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_WorkFlowStat Kingdee.BOS.Mobile.FormPlugIns.Stat.WorkFlowStatEdit");
            // Today: process 150/60 = 2.5; tasks (30+90)/2 = 60 minutes = 1.0; mobile 30 = 0.5; PC
            // 90 = 1.5; one task per client.
            Assert.Equal(new[] { "FProcAvgCost.value 2.5", "FAssignAvgCost.value 1.0", "FMobAvgCost.value 0.5", "FPCAvgCost.value 1.5" }, log.Skip(1).Take(4));
            Assert.Equal("移动端(1人次)=1,PC端(1人次)=1", Pie(runner));
            log = runner.Steps("event TabItemSelectedChange {`TabIndex`: 1}");
            // Tab 1 adds the 3-day rows: processes (150+90)/2 = 2.0; tasks 165/3 = 55 minutes =
            // 0.9; mobile 37.5 minutes = 0.6.
            Assert.Equal(new[] { "FProcAvgCost.value 2.0", "FAssignAvgCost.value 0.9", "FMobAvgCost.value 0.6", "FPCAvgCost.value 1.5" }, log.Take(4));
            Assert.Equal("移动端(2人次)=2,PC端(1人次)=1", Pie(runner));
            // Tab 2 adds the 20-day process: 840/3 = 280 minutes = 4.7; the 60-day one stays out.
            Assert.Equal("FProcAvgCost.value 4.7", runner.Steps("event TabItemSelectedChange {`TabIndex`: 2}")[0]);
            log = runner.Steps("event LabelClick {`Key`: `FLBASSIGNAVGCOST`}");
            // The label opens the ranking with the current tab as StatTimeType and 2 as StatType,
            // both strings, then reselects tab 2.
            Assert.Equal("showform MOB_WorkFlowTopCost (MobileShowParameter) {\"StatTimeType\":\"2\",\"StatType\":\"2\"}", log[0]);
            Assert.Contains("FTab.selectedIndex 2", log);
        }

        [Fact]
        public void TopCostChartsTheCostliestEightAndATapShowsThatProcess()
        {
            var runner = Runner(procs: 9);
            runner.Steps("open MOB_WorkFlowTopCost Kingdee.BOS.Mobile.FormPlugIns.Stat.WorkFlowTopCostEdit StatTimeType=1 StatType=1");
            var chart = (BarChartData)runner.Host.Top.Model.GetValue("FBarChartField");
            // Of the ten processes in range the costliest eight are kept, drawn in rising order;
            // 请假审批流程 at 1.5 and P2 at 2 drop out, and names longer than four characters are cut
            // with "...".
            Assert.Equal(new[] { "费用报销...", "P3", "P4", "P5", "P6", "P7", "P8", "P9" }, chart.yAxis.data);
            Assert.Equal(new[] { 2.5m, 3, 4, 5, 6, 7, 8, 9 }, chart.series[0].data);
            Assert.Equal("TOP8 流程耗时（单位：小时）", chart.title.text);
            runner.Steps("event ChartFieldClick {`Key`: `FBarChartField`, `Value`: {`dataIndex`: 0}}");
            // A tap shows the full untruncated name of the bar at that index.
            Assert.Equal("费用报销流程", runner.Host.Top.Model.GetValue("FProcName"));
            runner.Steps("event ChartFieldClick {`Key`: `FBarChartField`, `Value`: {`dataIndex`: 7}}");
            Assert.Equal("P9", runner.Host.Top.Model.GetValue("FProcName"));
        }

        [Fact]
        public void TopCostOfMobileTasksRanksUsersAndATapShowsNoName()
        {
            var runner = Runner();
            runner.Steps("open MOB_WorkFlowTopCost Kingdee.BOS.Mobile.FormPlugIns.Stat.WorkFlowTopCostEdit StatTimeType=1 StatType=3");
            // StatType 3 ranks only tasks done on the Mob client, and tapping one writes nothing.
            Assert.Equal(new[] { "张三", "王五" }, ((BarChartData)runner.Host.Top.Model.GetValue("FBarChartField")).yAxis.data);
            Assert.Empty(runner.Steps("event ChartFieldClick {`Key`: `FBarChartField`, `Value`: {`dataIndex`: 0}}"));
        }
    }
}
