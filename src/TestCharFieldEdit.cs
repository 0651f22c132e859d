/*
 * Builds sample chart models and stores them in three chart fields of a mobile form when new data
 * is created. AfterCreateNewData calls one setter per field. Each setter fills a title, legend,
 * axes and series on a chart data object and passes the whole object to Model.SetValue. Within
 * each chart, the category labels and data lists have the same length, so every category has one
 * value. SetChartData writes a prebuilt JSON string into the histogram field instead of a model
 * object.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("图表字段测试")]
    public class TestCharFieldEdit : AbstractMobilePlugin
    {

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // The three setters write different fields, so their call order does not affect the
            // result.
            SetMulAxisHistogramChartData();
            SetHistogaryChartData();
            SetPointLineChartData();
        }

        /// <summary>
        /// Puts an income series and a price series on one category axis with two value axes, so
        /// values on very different scales share one chart.
        /// </summary>
        private void SetMulAxisHistogramChartData()
        {

            MulAxisHistogramChartData chartData = new MulAxisHistogramChartData();
            //标题
            Title title = new Title();
            // The same title block (left-aligned, top-left, empty subtitle) is repeated in each
            // setter.
            title.show = true;
            title.text = "万PCS";
            title.textAlign = "left";
            title.subtext = "";
            title.x = "left";
            title.y = "top";
            chartData.title = title;

            Kingdee.BOS.Mobile.Report.ChartDataModel.Legend legend = new Legend();
            // With the legend hidden, no legend data list is filled.
            legend.show = false;
            chartData.legend = legend;

            XAxis xAxis = new XAxis();
            xAxis.data = new List<string>() { "品牌甲", "品牌乙", "品牌丙", "品牌丁", "专供", "品牌戊" };
            xAxis.axisLabel.textStyle.color = "#6d7073";
            // In this model xAxis and yAxis are collections, unlike the single-axis models below,
            // so axes are added rather than configured in place.
            chartData.xAxis.Add(xAxis);

            YAxis yAxis = new YAxis();
            yAxis.type = "value";
            yAxis.name = "收入";
            yAxis.splitLine.lineStyle.color = new List<string>() { "#cccccc" };
            yAxis.axisLabel.textStyle.color = "#6d7073";
            // Bounds are strings; 0 to 100 fits the income values 13 to 80.
            yAxis.min = "0";
            yAxis.max = "100";
            chartData.yAxis.Add(yAxis);


            YAxis yAxis2 = new YAxis();
            yAxis2.type = "value";
            yAxis2.name = "价格";
            yAxis2.splitLine.lineStyle.color = new List<string>() { "#ff0000" };
            yAxis2.axisLabel.textStyle.color = "#6d7073";
            yAxis2.min = "0";
            // The second axis spans 0 to 5 to fit prices between 1.6 and 4.8, which would sit
            // almost flat against the 0–100 income axis.
            yAxis2.max = "5";
            chartData.yAxis.Add(yAxis2);


            HistogramChartSeries lineChartSeries = new HistogramChartSeries();
            lineChartSeries.name = "销售收入";
            // Only this series sets its type to line. The price series keeps whatever type
            // HistogramChartSeries starts with. areaStyle gives the line a translucent fill color.
            lineChartSeries.type = "line";
            lineChartSeries.data = new List<decimal>() { 60, 80, 45, 70, 13, 37 };
            lineChartSeries.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(255,242,233,0.7)" };
            chartData.series.Add(lineChartSeries);


            HistogramChartSeries histogramChartSeries = new HistogramChartSeries();
            histogramChartSeries.name = "价格";
            // yAxisIndex is a zero-based position in chartData.yAxis in the order the axes were
            // added, so 1 binds price to yAxis2. The income series does not set it.
            histogramChartSeries.yAxisIndex = "1";
            histogramChartSeries.data = new List<decimal>() { 3.55m, 4.8m, 2.3m, 3.1m, 1.6m, 4.1m };
            // The six colors match the six categories and six values by position, e.g. the value
            // 2.3 pairs with #5acde0.
            histogramChartSeries.itemStyle.normal.color = new List<string>() { "#9f93f9", "#ffd16f", "#5acde0", "#fc7b5d", "#a7a7a7", "#f38ec3" };
            chartData.series.Add(histogramChartSeries);

            // The chart model object itself is passed as the field value.
            this.Model.SetValue("FMulHistogramChartField", chartData);
        }



        /// <summary>
        /// Draws three monthly series (target, income and cost) over four months, with the legend
        /// centred below the chart.
        /// </summary>
        private void SetPointLineChartData()
        {
            PointLineChartData chartData = new PointLineChartData();

            //标题
            Title title = new Title();
            title.show = true;
            title.text = "万PCS";
            title.textAlign = "left";
            title.subtext = "";
            title.x = "left";
            title.y = "top";
            chartData.title = title;

            // This model already holds a legend, an x axis and a y axis, so they are configured in
            // place rather than created.
            chartData.legend.show = true;
            chartData.legend.x = "center";
            chartData.legend.y = "bottom";
            // Legend entries are matched to series by name, so these strings must equal the series
            // names set below. The legend order is set by this list, not by the order in which the
            // series are added.
            chartData.legend.data = new List<string>() { "销售目标", "销售收入", "销售成本" };

            chartData.xAxis.data = new List<string>() { "9月", "10月", "11月", "12月" };
            chartData.xAxis.axisLabel.textStyle.color = "#6d7073";
            chartData.yAxis.axisLabel.textStyle.color = "#6d7073";

            //销售成本
            PointLineChartSeries baseChartSeries2 = new PointLineChartSeries();
            baseChartSeries2.name = "销售成本";
            baseChartSeries2.data = new List<decimal>() { 1600, 3800, 900, 2000 };
            // Each series gets its own fill color with alpha 0.7, so overlapping areas stay
            // visible.
            baseChartSeries2.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(233,231,237,0.7)" };

            //销售收入
            PointLineChartSeries baseChartSeries1 = new PointLineChartSeries();
            baseChartSeries1.name = "销售收入";
            baseChartSeries1.data = new List<decimal>() { 6000, 8000, 4500, 7000 };
            baseChartSeries1.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(255,242,233,0.7)" };

            chartData.series.Add(baseChartSeries1);
            chartData.series.Add(baseChartSeries2);

            //销售目标
            PointLineChartSeries baseChartSeries = new PointLineChartSeries();
            baseChartSeries.name = "销售目标";
            baseChartSeries.data = new List<decimal>() { 7200, 9800, 8500, 10600 };
            baseChartSeries.itemStyle.normal.areaStyle.color = new List<string>() { "rgba(255,246,244,0.7)" };

            chartData.series.Add(baseChartSeries);

            this.Model.SetValue("FPointLineChartField", chartData);
        }

        /// <summary>
        /// A single-series version of the multi-axis chart: the same six categories and price
        /// values, one value axis with no bounds set here, and a hidden legend.
        /// </summary>
        private void SetHistogaryChartData() {

            HistogramChartData chartData = new HistogramChartData();
            //标题
            Title title = new Title();
            title.show = true;
            title.text = "万PCS";
            title.textAlign = "left";
            title.subtext = "";
            title.x = "left";
            title.y = "top";
            chartData.title = title;

            Kingdee.BOS.Mobile.Report.ChartDataModel.Legend legend = new Legend();
            legend.show = false;
            chartData.legend = legend;

            chartData.xAxis.data = new List<string>() { "品牌甲", "品牌乙", "品牌丙", "品牌丁", "专供", "品牌戊" };
            chartData.xAxis.axisLabel.textStyle.color = "#6d7073";

            chartData.yAxis.axisLabel.textStyle.color = "#6d7073";

            // The series type is not set, so it stays as HistogramChartSeries initializes it.
            HistogramChartSeries histogramChartSeries = new HistogramChartSeries();
            histogramChartSeries.name = "商品";
            histogramChartSeries.data = new List<decimal>() { 3.55m, 4.8m, 2.3m, 3.1m, 1.6m, 4.1m };
            histogramChartSeries.itemStyle.normal.color = new List<string>() { "#9f93f9", "#ffd16f", "#5acde0", "#fc7b5d", "#a7a7a7", "#f38ec3" };
            chartData.series.Add(histogramChartSeries);
            this.Model.SetValue("FHistogramChartField", chartData);
        }
        public override void ChartFieldClick(ChartFieldClickEventArgs e)
        {
            // Only forwards to the base handler; clicks on the chart fields get no extra handling
            // here.
            base.ChartFieldClick(e);         
        }
        private void SetChartData() {
            // The text describes two value axes bounded 0–10 and 0–20, and two series both named
            // 商品, one of type bar and one of type line.
            string jsonstr = "{\"xAxis\":{\"show\":true,\"splitNumber\":null,\"boundaryGap\":\"[0,0]\",\"max\":\"auto\",\"min\":\"auto\",\"type\":\"category\",\"axisTick\":{\"show\":false,\"inside\":false,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"splitArea\":{\"show\":false,\"areaStyle\":{\"color\":[]}},\"axisLine\":{\"show\":true,\"onZero\":true,\"lineStyle\":{\"color\":\"#cccccc\",\"width\":1.0,\"type\":\"solid\"}},\"splitLine\":{\"show\":false,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"data\":[\"品牌甲\",\"品牌乙\",\"品牌丙\",\"品牌丁\",\"专供\",\"品牌戊\"],\"axisLabel\":{\"show\":true,\"rotate\":0.0,\"margin\":8.0,\"clickable\":false,\"formatter\":null,\"textStyle\":{\"color\":\"#6d7073\",\"align\":\"center\",\"fontSize\":12.0,\"fontWeight\":\"normal\"}}},\"yAxis\":[{\"show\":true,\"max\":\"10\",\"min\":\"0\",\"type\":\"value\",\"axisTick\":{\"show\":false,\"inside\":false,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"splitArea\":{\"show\":false,\"areaStyle\":{\"color\":[]}},\"axisLine\":{\"show\":false,\"onZero\":true,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"splitLine\":{\"show\":true,\"lineStyle\":{\"color\":[\"#cccccc\"],\"width\":1.0,\"type\":\"solid\"}},\"data\":[],\"axisLabel\":{\"show\":true,\"rotate\":0.0,\"margin\":8.0,\"clickable\":false,\"formatter\":null,\"textStyle\":{\"color\":\"#6d7073\",\"align\":\"left\",\"fontSize\":12.0,\"fontWeight\":\"normal\"}}},{\"show\":true,\"max\":\"20\",\"min\":\"0\",\"type\":\"value\",\"axisTick\":{\"show\":false,\"inside\":false,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"splitArea\":{\"show\":false,\"areaStyle\":{\"color\":[]}},\"axisLine\":{\"show\":false,\"onZero\":true,\"lineStyle\":{\"color\":\"\",\"width\":1.0,\"type\":\"solid\"}},\"splitLine\":{\"show\":true,\"lineStyle\":{\"color\":[\"#cccccc\"],\"width\":1.0,\"type\":\"solid\"}},\"data\":[],\"axisLabel\":{\"show\":true,\"rotate\":0.0,\"margin\":8.0,\"clickable\":false,\"formatter\":null,\"textStyle\":{\"color\":\"#6d7073\",\"align\":\"left\",\"fontSize\":12.0,\"fontWeight\":\"normal\"}}}],\"grid\":{\"x\":\"10%\",\"y\":\"60\",\"x2\":\"3%\",\"y2\":\"60\"},\"calculable\":false,\"title\":{\"show\":true,\"text\":\"万PCS\",\"link\":\"\",\"subtext\":\"\",\"sublink\":\"\",\"textAlign\":\"left\",\"x\":\"left\",\"y\":\"top\",\"textStyle\":{\"color\":\"rgb(0,0,0)\",\"align\":\"left\",\"fontSize\":12.0,\"fontWeight\":\"normal\"}},\"legend\":{\"show\":false,\"orient\":\"horizontal\",\"x\":\"left\",\"y\":\"top\",\"selectedMode\":\"true\",\"itemWidth\":20.0,\"itemHeight\":14.0,\"textStyle\":{\"color\":\"#333\",\"align\":\"left\",\"fontSize\":12.0,\"fontWeight\":\"normal\"},\"data\":[]},\"series\":[{\"type\":\"bar\",\"labelLine\":{\"show\":true},\"areaStyle\":{\"color\":[]}}},\"name\":\"商品\",\"data\":[3.55,4.8,2.3,3.1,1.6,4.1]},{\"stack\":\"\",\"barWidth\":null,\"barMaxWidth\":null,\"barMinHeight\":null,\"clickable\":true,\"type\":\"line\",\"itemStyle\":{\"normal\":{\"label\":{\"show\":true,\"position\":\"outer\",\"formatter\":\"\",\"textStyle\":{\"color\":\"rgb(0,0,0)\",\"align\":\"left\",\"fontSize\":12.0,\"fontWeight\":\"normal\"}},\"color\":[\"#9f93f9\",\"#ffd16f\",\"#5acde0\",\"#fc7b5d\",\"#a7a7a7\",\"#f38ec3\"],\"labelLine\":{\"show\":true},\"areaStyle\":{\"color\":[]}}},\"name\":\"商品\",\"data\":[13.55,14.8,12.3,13.1,11.6,4.1]}],\"style\":null}";
            // A JSON string, not a chart model object, is passed as the value of the same field
            // that SetHistogaryChartData fills.
            this.Model.SetValue("FHistogramChartField", jsonstr);
        }
    }
}
