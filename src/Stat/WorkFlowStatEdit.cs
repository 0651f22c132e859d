/*
 * Shows workflow statistics for a chosen period on a mobile form. DoBindData fetches one
 * statistics object for the period in _statTimeType. It writes four average-cost figures into
 * labels and builds a two-slice pie chart of mobile against PC handling counts. It runs on first
 * bind and again on each tab switch, which is the only place the period changes. Clicking any cost
 * figure or its caption opens the MOB_WorkFlowTopCost form with the current period and the
 * matching statistic type.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.Stat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
namespace Kingdee.BOS.Mobile.FormPlugIns.Stat
{
    /// <summary>
    /// 工作流统计
    /// </summary>
    [Description("工作流统计表单插件")]
    public class WorkFlowStatEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Selected statistics period; starts at day to match the first tab and is changed only by
        /// TabItemSelectedChange.
        /// </summary>
        StatTimeType _statTimeType = StatTimeType.day;
        /// <summary>
        /// Every average cost is divided by this before rounding to one decimal place; with a
        /// divider of 60, for instance, a cost of 125 would show as 2.1.
        /// </summary>
        int _divider = StatConst.Divider;

        /// <summary>
        /// The first bind uses the default day period, and UpdateView then pushes the chart field
        /// to the client.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            DoBindData();
            this.View.UpdateView("FPieChartField");
        }

        public override void TabItemSelectedChange(TabItemSelectedChangeEventArgs e)
        {
            // Tabs 0, 1 and 2 select day, week and month; any other index keeps the period and
            // does not reload.
            switch (e.TabIndex)
            {
                case 0:
                    
                    _statTimeType = StatTimeType.day;              
                    DoBindData();                 
                    break;
                case 1:
                    
                    _statTimeType = StatTimeType.week;
                    DoBindData();
                    break;
                case 2:
                   
                    _statTimeType = StatTimeType.month;                   
                    DoBindData();                    
                    break;
                    
            }
        }

        public override void LabelClick(LabelClickEventArgs e)
        {
            // Default used when the key matches none of the cases below.
            string statType = StatTypeConst.Proc;
            // Upper-casing makes the match case-insensitive, and each statistic is reachable from
            // both its value label and its FLB caption label.
            switch (e.Key.ToUpper())
            {
                case "FPROCAVGCOST":
                case "FLBPROCAVGCOST":
                    statType = StatTypeConst.Proc;
                    break;
                case "FASSIGNAVGCOST":
                case "FLBASSIGNAVGCOST":
                    statType = StatTypeConst.Assign;
                    break;
                case "FMOBAVGCOST":
                case "FLBMOBAVGCOST":
                    statType = StatTypeConst.Mob;
                    break;
                case "FPCAVGCOST":
                case "FLBPCAVGCOST":
                    statType = StatTypeConst.PC;
                    break;
            }
            MobileShowParameter pageparam = new MobileShowParameter();
            pageparam.FormId = "MOB_WorkFlowTopCost";
            // The period travels as the enum's integer value in text form, the same period the
            // figures on screen were loaded for.
            pageparam.CustomParams.Add("StatTimeType", ((int)_statTimeType).ToString());
            pageparam.CustomParams.Add("StatType", statType);
            this.View.ShowForm(pageparam);
        }
        private void DoBindData()
        {
            var stat = WorkFlowStatServiceHelper.GetWorkFlowStat(this.Context, _statTimeType);

            this.View.GetControl("FProcAvgCost").SetCustomPropertyValue("value", Math.Round(stat.ProcAvgCost / _divider, 1));
            this.View.GetControl("FAssignAvgCost").SetCustomPropertyValue("value", Math.Round(stat.AssignAvgCost / _divider, 1));
            this.View.GetControl("FMobAvgCost").SetCustomPropertyValue("value", Math.Round(stat.MobAvgCost / _divider, 1));
            this.View.GetControl("FPCAvgCost").SetCustomPropertyValue("value", Math.Round(stat.PCAvgCost / _divider, 1));

            // The PC count is derived rather than fetched: with 50 handlings in total and 20 on
            // mobile, PC gets 30.
            int PCHandleTime = stat.AllHandleTime - stat.MobHandleTime;
            var pieChartData = new PieChartData();
            pieChartData.title.text = ResManager.LoadKDString("任务处理分布", "0021179000004084", SubSystemType.MOBILE);
            pieChartData.title.subtext = "";
            var labels = new List<string>() {
                string.Format(ResManager.LoadKDString("移动端({0}人次)","0021179000004085", SubSystemType.MOBILE), stat.MobHandleTime),
                string.Format(ResManager.LoadKDString("PC端({0}人次)", "0021179000004086", SubSystemType.MOBILE), PCHandleTime)};
            // Values sit at the same index as their labels, mobile first, and the loop below pairs
            // them into slices.
            var labelDatas = new List<decimal>() { stat.MobHandleTime, PCHandleTime };
            var legend = new Legend();
            legend.show = true;
            legend.x = "center";
            legend.y = "bottom";
            legend.data = labels;
            pieChartData.legend = legend;
            var series = new PieChartSeries();
            // An inner radius of 0 draws a full pie rather than a ring.
            series.radius = new string[] { "0", "70%" };
            // Colours apply in slice order, so the first goes to mobile and the second to PC.
            series.itemStyle.normal.color = new List<string>() { "#F95959", "#7CCE8D" };
            for (int i = 0; i < labels.Count; i++)
            {
                var item = new PieChartSeriesItem();
                item.value = labelDatas[i];
                item.name = labels[i];
                series.data.Add(item);
            }
            pieChartData.series.Add(series);
            // Setting the field value is what hands the finished chart to the pie control.
            Model.SetValue("FPieChartField", pieChartData);
        }
    }
}
