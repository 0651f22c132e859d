/*
 * Checks the mobile chart plug-ins by opening each one through the runner. Each test reads either
 * the items pushed to a chart control or the chart data object held in a chart field of the form
 * model. Data-driven charts read the Test_MOB_ChartData rows from the fixture. Chart-field forms
 * open over an empty fixture, so what they show is fixed in the plug-in. Button and tap events are
 * then raised on the same runner, and the tests compare the returned lines and the model values
 * those events changed.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// Record 1 has six points with a tie at 3, which the ranking test uses to show tie order.
        /// Record 2 comes second, and its single point never appears in the asserted outputs,
        /// because the charts show only the first record.
        /// </summary>
        private const string Records = @"{
          'store': {
            'Test_MOB_ChartData': [
              { 'Id': 1, 'Caption': '销售', 'xAxisName': '员工', 'yAxisName': '金额', 'FEntity': [
                { 'xValue': 'A', 'yValue': 9.0 }, { 'xValue': 'B', 'yValue': 3.0 }, { 'xValue': 'C', 'yValue': 7.0 },
                { 'xValue': 'D', 'yValue': 3.0 }, { 'xValue': 'E', 'yValue': 1.0 }, { 'xValue': 'F', 'yValue': 8.0 } ] },
              { 'Id': 2, 'Caption': '其他', 'xAxisName': 'x', 'yAxisName': 'y', 'FEntity': [ { 'xValue': 'Z', 'yValue': 5000.0 } ] } ]
          }
        }";

        /// <summary>
        /// Every fixture in this class is written with single quotes and converted here.
        /// </summary>
        private static Example.Runner Runner(string json) => Play.With(json.Replace('\'', '"'));

        /// <summary>The newest items a chart control was given.</summary>
        private static JObject Items(List<string> log, string chart) => JObject.Parse(log.Last(l => l.StartsWith(chart + ".items ")).Substring(chart.Length + 7));

        /// <summary>
        /// Joins objectData into comma-separated name=value pairs in their given order, so the
        /// comparisons also check ordering; for example "A=9,B=3".
        /// </summary>
        private static string Points(JObject items) => string.Join(",", items["objectData"].Select(d => d["categoryName"] + "=" + d["categoryvalue"]));

        /// <summary>
        /// An empty fixture is enough for plug-ins whose chart data is fixed in code.
        /// </summary>
        private static IDynamicFormModel Open(string plugIn) => Open(Runner("{}"), plugIn);

        /// <summary>
        /// Returns the model of the form now on top of the host, so GetValue and DataObject read
        /// whatever the plug-in set during the open.
        /// </summary>
        private static IDynamicFormModel Open(Example.Runner runner, string plugIn)
        {
            runner.Steps("open MOB_Chart Kingdee.BOS.Mobile.FormPlugIns." + plugIn);
            return runner.Host.Top.Model;
        }

        [Theory]
        [InlineData("TestPieEdit", "FPieChart")]
        [InlineData("TestPointLineEdit", "FPointLineChart")]
        [InlineData("TestRadarEdit", "FRadarChart")]
        [InlineData("TestHistogramEdit", "FHistogram")]
        public void ChartControlShowsTheFirstRecordInOrderAndNothingWithoutOne(string plugIn, string chart)
        {
            var items = Items(Runner(Records).Steps("open MOB_Chart Kingdee.BOS.Mobile.FormPlugIns." + plugIn), chart);
            Assert.Equal("销售 员工 金额", items["caption"] + " " + items["xAxisName"] + " " + items["yAxisName"]);
            Assert.Equal("A=9,B=3,C=7,D=3,E=1,F=8", Points(items));
            Assert.DoesNotContain(Runner("{}").Steps("open MOB_Chart Kingdee.BOS.Mobile.FormPlugIns." + plugIn), l => l.StartsWith(chart));
        }

        [Fact]
        public void BarChartHasATrendLineAndLabelsBarsAbove4000()
        {
            // The values 4000.0 and 4000.5 sit on either side of the threshold. Only the bar
            // strictly above 4000 gets a display value and tool text, and the trend line stays at
            // 3000.
            var runner = Runner(@"{ 'store': { 'Test_MOB_ChartData': [ { 'Id': 1, 'Caption': 'c', 'xAxisName': 'x', 'yAxisName': 'y', 'FEntity': [
                { 'xValue': 'A', 'yValue': 4000.0 }, { 'xValue': 'B', 'yValue': 4000.5 } ] } ] } }");
            var items = Items(runner.Steps("open MOB_Bar Kingdee.BOS.Mobile.FormPlugIns.TestBarCharEdit"), "FBarChart");
            Assert.Equal("3000", (string)items["TrendLine"]["value"]);
            Assert.Null((string)items["objectData"][0]["displayValue"]);
            Assert.Equal("满足", (string)items["objectData"][1]["displayValue"]);
            Assert.Equal("大于4000，满足需求", (string)items["objectData"][1]["toolText"]);
        }

        [Fact]
        public void SellRatingShowsTheTopFiveAndTheButtonsSwapToTheBottomFive()
        {
            var runner = Runner(Records);
            // Opening shows the five largest values in descending order. B comes before D in the
            // tie at 3, so ties keep their stored order, and E=1 drops out.
            Assert.Equal("A=9,F=8,C=7,B=3,D=3", Points(Items(runner.Steps("open MOB_SellRating Kingdee.BOS.Mobile.FormPlugIns.Test.TestSellRating"), "FHistogram")));
            // The switch needs both ButtonClick and AfterButtonClick. It then shows the five
            // smallest values in ascending order, again keeping the stored order for the tie,
            // while the sort label and the two button colours change places.
            var log = runner.Steps("event ButtonClick {`Key`: `FBtnLast5`}", "event AfterButtonClick {`Key`: `FBtnLast5`}");
            Assert.Equal("E=1,B=3,D=3,C=7,F=8", Points(Items(log, "FHistogram")));
            Assert.Contains("value FLblSort = `销售排名 后五名`".Replace('`', '"'), log);
            Assert.Contains("FBtnLast5.backcolor `255,77,188,240`".Replace('`', '"'), log);
            Assert.Contains("FBtnFirst5.backcolor `255,255,255,255`".Replace('`', '"'), log);
            // Going back to the first five restores the original order, label and highlight on the
            // same runner.
            log = runner.Steps("event ButtonClick {`Key`: `FBtnFirst5`}", "event AfterButtonClick {`Key`: `FBtnFirst5`}");
            Assert.Equal("A=9,F=8,C=7,B=3,D=3", Points(Items(log, "FHistogram")));
            Assert.Contains("value FLblSort = `销售排名 前五名`".Replace('`', '"'), log);
            Assert.Contains("FBtnFirst5.backcolor `255,77,188,240`".Replace('`', '"'), log);
        }

        [Fact]
        public void ChartFieldFormsPutTheirFixedChartsInTheirFields()
        {
            // The pie legend must list the same names in the same order as the series data.
            var pie = (PieChartData)Open("TestPieChartEdit").GetValue("FPieChartField");
            Assert.Equal("电商客户=32,商超客户=22,品牌客户=28,其他客户=18,品牌客户2=15", string.Join(",", pie.series[0].data.Select(d => d.name + "=" + d.value)));
            Assert.Equal(pie.legend.data, pie.series[0].data.Select(d => d.name));
            var radar = (RadarChartData)Open("TestRadarChartEdit").GetValue("FRadarChartField");
            Assert.Equal(6, radar.polar[0].indicator.Count);
            Assert.Equal(new[] { 5000m, 14000, 28000, 31000, 42000, 21000 }, radar.series[0].data[1].value);
            // One form fills three chart fields at once. The multi-axis chart has a line series
            // followed by a bar series, and the bar series is placed on y-axis index "1".
            var model = Open("TestCharFieldEdit");
            var mulAxis = (MulAxisHistogramChartData)model.GetValue("FMulHistogramChartField");
            Assert.Equal(new[] { "line", "bar" }, mulAxis.series.Select(s => s.type));
            Assert.Equal("1", mulAxis.series[1].yAxisIndex);
            Assert.Equal(new[] { 3.55m, 4.8m, 2.3m, 3.1m, 1.6m, 4.1m }, ((HistogramChartData)model.GetValue("FHistogramChartField")).series[0].data);
            Assert.Equal(new[] { "销售收入", "销售成本", "销售目标" }, ((PointLineChartData)model.GetValue("FPointLineChartField")).series.Select(s => s.name));
            var line = (PointLineChartData)Open("TestLinePointChartFieldEdit").GetValue("FPointLineChartField");
            Assert.Equal("销售收入:6000,8000,4500,7000 销售成本:1600,3800,900,2000 销售目标:7200,9800,8500,10600", string.Join(" ", line.series.Select(s => s.name + ":" + string.Join(",", s.data))));
        }

        [Fact]
        public void PeriodButtonsSwapTheChartAndMoveTheHighlight()
        {
            var runner = Runner("{}");
            // The period forms start on a default button. The customer and bestseller forms start
            // on FBtnDay and the profit form on FBtnMonth, as the refresh of the previous button
            // after the first click shows.
            var model = Open(runner, "MobileCustomerAnalysis");
            var log = runner.Steps("event ButtonClick {`Key`: `FBtnMonth`}");
            Assert.Equal(new[] { 28m, 15, 18, 22, 32 }, ((PieChartData)model.GetValue("FPieChartField")).series[0].data.Select(d => d.value));
            // The first four lines give FBtnDay back its plain colours and highlight FBtnMonth.
            // For the FBtnMonth lines only the property names are compared, so their colour values
            // go unchecked.
            Assert.Equal(new[] { "FBtnDay.forecolor `83,169,252`", "FBtnDay.backcolor `238, 242, 252`", "FBtnMonth.forecolor", "FBtnMonth.backcolor" }.Select(l => l.Replace('`', '"')), log.Take(4).Select(l => l.StartsWith("FBtnMonth") ? l.Split(' ')[0] : l));
            // The click ends with three refreshes: the new button under an upper-case key, the
            // previous button, then the chart field.
            Assert.Equal(new[] { "updateview FBTNMONTH", "updateview FBtnDay", "updateview FPieChartField" }, log.Skip(log.Count - 3));
            // Skipping the four colour lines and the year button's own refresh leaves the previous
            // button's refresh, which names FBTNMONTH.
            Assert.Contains("updateview FBTNMONTH", runner.Steps("event ButtonClick {`Key`: `FBtnYear`}").Skip(5));

            model = Open(runner = Runner("{}"), "MobileProfitAnalysis");
            log = runner.Steps("event ButtonClick {`Key`: `FBtnQuarter`}");
            Assert.Equal(new[] { 8000m, 7200, 6000, 4600 }, ((PointLineChartData)model.GetValue("FPointLineChartField")).series[0].data);
            Assert.Equal(new[] { "updateview FBTNQUARTER", "updateview FBtnMonth", "updateview FPointLineChartField" }, log.Skip(log.Count - 3));

            model = Open(runner = Runner("{}"), "MobileHTMLCommodityBestsellers");
            log = runner.Steps("event ButtonClick {`Key`: `FBtnMonth`}");
            Assert.Equal(new[] { 4.8m, 4.1m, 2.3m, 1.6m, 3.55m, 3.1m }, ((HistogramChartData)model.GetValue("FHistogramChartField")).series[0].data);
            Assert.Equal(new[] { "updateview FBTNMONTH", "updateview FBtnDay", "updateview FHistogramChartField" }, log.Skip(log.Count - 3));
            // A tap carrying dataIndex 1 fills four DataObject entries: two amounts, a title built
            // from the tapped dataName, and a rate.
            runner.Steps("event ChartFieldClick {`Key`: `FHistogramChartField`, `Value`: {`dataIndex`: 1, `dataName`: `白晳`}}");
            Assert.Equal(new object[] { "￥19233.8", "￥19233.8", "白晳销售跟踪", "89%" }, new[] { "SalesOrders", "AmountReceivable", "SelectedTitle", "DeliveryRate" }.Select(k => model.DataObject[k]));
        }

        [Fact]
        public void BestsellersIgnoreATapWithoutABar()
        {
            var runner = Runner("{}");
            var model = Open(runner, "MobileHTMLCommodityBestsellers");
            // A tap without a dataIndex returns no lines and leaves SalesOrders unset.
            Assert.Empty(runner.Steps("event ChartFieldClick {`Key`: `FHistogramChartField`, `Value`: {`dataName`: `白晳`}}"));
            Assert.Null(model.DataObject["SalesOrders"]);
        }
    }
}
