// Stand-in for the host platform's mobile charts (not the real thing): the chart data that the client
// draws, plain classes whose nested parts exist when created, and the chart controls, which log what
// they are given.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;

namespace Kingdee.BOS.Mobile.Report.ChartDataModel
{
    public class Title
    {
        public bool show { get; set; } = true;
        public string text { get; set; }
        public string subtext { get; set; }
        public string textAlign { get; set; }
        public string x { get; set; }
        public string y { get; set; }
    }

    public class Legend
    {
        public bool show { get; set; } = true;
        public string orient { get; set; }
        public string x { get; set; }
        public string y { get; set; }
        public List<string> data { get; set; } = new List<string>();
    }

    public class Grid
    {
        public string x { get; set; }
        public string y { get; set; }
        public string x2 { get; set; }
    }

    public class TextStyle
    {
        public string color { get; set; }
    }

    public class AxisLabel
    {
        public TextStyle textStyle { get; set; } = new TextStyle();
    }

    public class LineStyle
    {
        public List<string> color { get; set; } = new List<string>();
    }

    public class SplitLine
    {
        public LineStyle lineStyle { get; set; } = new LineStyle();
    }

    public class XAxis
    {
        public string type { get; set; } = "category";
        public List<string> data { get; set; } = new List<string>();
        public AxisLabel axisLabel { get; set; } = new AxisLabel();
    }

    public class YAxis
    {
        public string type { get; set; }
        public string name { get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public List<string> data { get; set; } = new List<string>();
        public AxisLabel axisLabel { get; set; } = new AxisLabel();
        public SplitLine splitLine { get; set; } = new SplitLine();
    }

    public class AreaStyle
    {
        public List<string> color { get; set; } = new List<string>();
    }

    public class Label
    {
        public string position { get; set; }
    }

    public class ItemStyleNormal
    {
        public List<string> color { get; set; } = new List<string>();
        public AreaStyle areaStyle { get; set; } = new AreaStyle();
        public Label label { get; set; } = new Label();
    }

    public class ItemStyle
    {
        public ItemStyleNormal normal { get; set; } = new ItemStyleNormal();
    }

    /// <summary>What every chart has: title, legend and grid.</summary>
    public abstract class BaseChartData
    {
        public Title title { get; set; } = new Title();
        public Legend legend { get; set; } = new Legend();
        public Grid grid { get; set; } = new Grid();
    }

    public abstract class BaseChartSeries
    {
        public string name { get; set; }
        public string type { get; set; }
        public ItemStyle itemStyle { get; set; } = new ItemStyle();
    }

    public class PieChartData : BaseChartData
    {
        public List<PieChartSeries> series { get; set; } = new List<PieChartSeries>();
    }

    public class PieChartSeries : BaseChartSeries
    {
        public PieChartSeries() { this.type = "pie"; }

        public string[] center { get; set; }
        public string[] radius { get; set; }
        public List<PieChartSeriesItem> data { get; set; } = new List<PieChartSeriesItem>();
    }

    public class PieChartSeriesItem
    {
        public string name { get; set; }
        public decimal value { get; set; }
    }

    public class RadarChartData : BaseChartData
    {
        public List<PolarItem> polar { get; set; } = new List<PolarItem>();
        public List<RadarChartSeries> series { get; set; } = new List<RadarChartSeries>();
    }

    public class PolarItem
    {
        public List<IndicatorItem> indicator { get; set; } = new List<IndicatorItem>();
    }

    public class IndicatorItem
    {
        public string text { get; set; }
        public decimal max { get; set; }
    }

    public class RadarChartSeries : BaseChartSeries
    {
        public RadarChartSeries() { this.type = "radar"; }

        public List<RadarChartSeriesItem> data { get; set; } = new List<RadarChartSeriesItem>();
    }

    public class RadarChartSeriesItem
    {
        public string name { get; set; }
        public List<decimal> value { get; set; } = new List<decimal>();
    }

    /// <summary>Vertical bars over a category x axis.</summary>
    public class HistogramChartData : BaseChartData
    {
        public XAxis xAxis { get; set; } = new XAxis();
        public YAxis yAxis { get; set; } = new YAxis { type = "value" };
        public List<HistogramChartSeries> series { get; set; } = new List<HistogramChartSeries>();
    }

    /// <summary>Bars and lines over several value axes.</summary>
    public class MulAxisHistogramChartData : BaseChartData
    {
        public List<XAxis> xAxis { get; set; } = new List<XAxis>();
        public List<YAxis> yAxis { get; set; } = new List<YAxis>();
        public List<HistogramChartSeries> series { get; set; } = new List<HistogramChartSeries>();
    }

    public class HistogramChartSeries : BaseChartSeries
    {
        public HistogramChartSeries() { this.type = "bar"; }

        public string yAxisIndex { get; set; }
        public List<decimal> data { get; set; } = new List<decimal>();
    }

    public class PointLineChartData : BaseChartData
    {
        public XAxis xAxis { get; set; } = new XAxis();
        public YAxis yAxis { get; set; } = new YAxis { type = "value" };
        public List<PointLineChartSeries> series { get; set; } = new List<PointLineChartSeries>();
    }

    public class PointLineChartSeries : BaseChartSeries
    {
        public PointLineChartSeries() { this.type = "line"; }

        public List<decimal> data { get; set; } = new List<decimal>();
    }

    /// <summary>Horizontal bars over a category y axis.</summary>
    public class BarChartData : BaseChartData
    {
        public XAxis xAxis { get; set; } = new XAxis { type = "value" };
        public YAxis yAxis { get; set; } = new YAxis { type = "category" };
        public List<BarChartSeries> series { get; set; } = new List<BarChartSeries>();
    }

    public class BarChartSeries : BaseChartSeries
    {
        public BarChartSeries() { this.type = "bar"; }

        public List<decimal> data { get; set; } = new List<decimal>();
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity
{
    /// <summary>The data of a chart control: caption, axis names and one detail per category.</summary>
    public class ChartDataEntity
    {
        public string caption { get; set; }
        public string xAxisName { get; set; }
        public string yAxisName { get; set; }
        public List<ChartDataDetail> objectData { get; set; } = new List<ChartDataDetail>();
    }

    public class ChartDataDetail
    {
        public string categoryName { get; set; }
        public decimal categoryvalue { get; set; }
        public string displayValue { get; set; }
        public string toolText { get; set; }
    }

    public class BarChartDataEntity : ChartDataEntity
    {
        public TrendLine TrendLine { get; set; }
    }

    /// <summary>A line drawn across the chart at a value, with its text.</summary>
    public class TrendLine
    {
        public TrendLine(string value, string text, bool show)
        {
            this.value = value;
            this.text = text;
            this.show = show;
        }

        public string value { get; set; }
        public string text { get; set; }
        public bool show { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class ChartView : Control
    {
        public void SetItems(ChartDataEntity data) => this.Write("items", data);
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    public class BarChartView : Control
    {
        public void SetItems(BarChartDataEntity data) => this.Write("items", data);
    }
}
