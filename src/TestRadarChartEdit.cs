/*
 * On a new record, fills FRadarChartField with a fixed radar chart comparing two series across six
 * indicators. The title sits top-left with a subtitle, and the legend stands vertically at the
 * bottom right. Both data items share the one PolarItem holding the indicators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("雷达图表字段测试")]
    public class TestRadarChartEdit : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            RadarChartData radarChartData = new RadarChartData();
            Title title = new Title();
            title.show = true;
            title.text = "预算 vs 开销（Budget vs spending）";
            title.textAlign = "left";
            title.subtext = "纯属虚构";
            title.x = "left";
            title.y = "top";
            radarChartData.title = title;
            radarChartData.legend.x = "right";
            radarChartData.legend.y = "bottom";
            radarChartData.legend.orient = "vertical";
            // These legend strings are the same text as the two series item names set below.
            radarChartData.legend.data = new List<string> { "预算分配（Allocated Budget）", "实际开销（Actual Spending）" };
            string[] indicatorNames = new string[] { "销售（sales）", "管理（Administration）", "信息技术（Information Techology）", "客服（Customer Support）", "研发（Development）", "市场（Marketing）" };
            // indicatorNames and indicatorMaxes are paired by index, so both arrays must keep the
            // same length. A shorter max array throws IndexOutOfRangeException in the loop below.
            int[] indicatorMaxes = new int[] { 6000, 16000, 30000, 38000, 52000, 25000 };
            PolarItem polarItem = new PolarItem();
            for (int i = 0; i < indicatorNames.Length; i++)
            {
                IndicatorItem indicatorItem = new IndicatorItem();
                indicatorItem.text = indicatorNames[i];
                indicatorItem.max = indicatorMaxes[i];
                polarItem.indicator.Add(indicatorItem);
            }
            radarChartData.polar.Add(polarItem);
            RadarChartSeries radarChartSeries = new RadarChartSeries();
            radarChartSeries.name = "预算 vs 开销（Budget vs spending）";
            RadarChartSeriesItem radarChartSeriesItem = new RadarChartSeriesItem();
            radarChartSeriesItem.name = "预算分配（Allocated Budget）";
            // Each value list is read in indicator order. For example, the second entry, 10000,
            // belongs to the second indicator, whose max is 16000.
            radarChartSeriesItem.value = new List<decimal> { 4300, 10000, 28000, 35000, 50000, 19000 };
            radarChartSeries.data.Add(radarChartSeriesItem);
            RadarChartSeriesItem radarChartSeriesItem2 = new RadarChartSeriesItem();
            radarChartSeriesItem2.name = "实际开销（Actual Spending）";
            // This list follows the same order as the budget list. For example, the fifth value,
            // 42000, sits under a max of 52000, against a budget of 50000.
            radarChartSeriesItem2.value = new List<decimal> { 5000, 14000, 28000, 31000, 42000, 21000 };
            radarChartSeries.data.Add(radarChartSeriesItem2);
            radarChartData.series.Add(radarChartSeries);
            base.Model.SetValue("FRadarChartField", radarChartData);
        }
    }
}
