/*
 * On new data, builds a point-line chart model and stores it in FPointLineChartField with one
 * SetValue call. The model has a left-aligned title, a legend at the bottom centre and four month
 * categories on the x axis. It also has three series with translucent area fills.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.The3rdParty.MiPush;
using Kingdee.BOS.The3rdParty.MiPush.Options;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试点线图表字段插件
    /// </summary>
    [Description("点线图表字段测试")]
    public class TestLinePointChartFieldEdit : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);

            var data = new PointLineChartData();
            data.title = new Title() { show = true, text = "万PCS", textAlign = "left", subtext = "", x = "left", y = "top" };
            data.legend.show = true;
            data.legend.x = "center";
            data.legend.y = "bottom";
            // These legend entries are the same strings as the names of the three series built
            // below.
            data.legend.data = new List<string>() { "销售目标", "销售收入", "销售成本" };
            // Each series below holds four values, one per month in this order; for example, 销售成本
            // for 10月 is 3800.
            data.xAxis.data = new List<string>() { "9月", "10月", "11月", "12月" };
            data.xAxis.axisLabel.textStyle.color = "#6d7073";
            data.yAxis.axisLabel.textStyle.color = "#6d7073";

            var series3 = new PointLineChartSeries()
            {
                name = "销售成本",
                data = new List<decimal>() { 1600, 3800, 900, 2000 }
            };
            series3.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(233,231,237,0.7)" };

            var series2 = new PointLineChartSeries()
            {
                name = "销售收入",
                data = new List<decimal>() { 6000, 8000, 4500, 7000 }
            };
            series2.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(255,242,233,0.7)" };

            var series1 = new PointLineChartSeries()
            {
                name = "销售目标",
                data = new List<decimal>() { 7200, 9800, 8500, 10600 }
            };
            series1.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(255,246,244,0.7)" };

            // Series are added in the order 收入, 成本, 目标, which differs from the legend order above;
            // this added order is the order of the series list in the model.
            data.series.Add(series2);
            data.series.Add(series3);
            data.series.Add(series1);

            Model.SetValue("FPointLineChartField", data);
        }
    }
}
