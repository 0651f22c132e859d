/*
 * On a new record, fills the FPieChartField chart field with a fixed five-slice pie. The title is
 * hidden, the legend is laid out horizontally at the bottom centre, and each slice is named from
 * categories with the matching entry of values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("饼图图表字段测试")]
    public class TestPieChartEdit : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            PieChartData pieChartData = new PieChartData();
            pieChartData.title.show = false;
            List<string> categories = new List<string> { "电商客户", "商超客户", "品牌客户", "其他客户", "品牌客户2" };
            List<decimal> values = new List<decimal> { 32m, 22m, 28m, 18m, 15m };
            Legend legend = new Legend();
            legend.show = true;
            legend.orient = "horizontal";
            legend.x = "center";
            legend.y = "bottom";
            // The legend is given the same categories list used for the slice names, so legend
            // entries and slices share exact strings.
            legend.data = categories;
            pieChartData.legend = legend;
            PieChartSeries pieChartSeries = new PieChartSeries();
            // The bound 5 is hard-coded and both lists hold five items. A longer loop would throw
            // ArgumentOutOfRangeException, and a shorter one would drop slices.
            for (int i = 0; i < 5; i++)
            {
                PieChartSeriesItem pieChartSeriesItem = new PieChartSeriesItem();
                pieChartSeriesItem.value = values[i];
                pieChartSeriesItem.name = categories[i];
                pieChartSeries.data.Add(pieChartSeriesItem);
            }
            pieChartData.series.Add(pieChartSeries);
            base.Model.SetValue("FPieChartField", pieChartData);
        }
    }
}
