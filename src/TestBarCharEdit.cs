/*
 * Bar chart test form. After binding, and after any button click, it loads the first
 * Test_MOB_ChartData record and copies its caption, axis names and FEntity rows into a
 * BarChartDataEntity. It then adds a trend line and binds the result to the FBarChart control.
 * Each call builds a new chart entity, so repeated clicks never pile rows into the same entity.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("条形图测试")]
    public class TestBarCharEdit : AbstractDynamicFormPlugIn
    {
        public override void AfterBindData(EventArgs e)
        {
            BindChart();
        }

        private void BindChart()
        {
            // Only the first loaded record is used; with none, the method returns and the chart is
            // left unbound.
            DynamicObject chartData = BusinessDataServiceHelper.Load(this.View.Context, "Test_MOB_ChartData", null, null).FirstOrDefault();

            if (chartData == null)
            {
                return;
            }

            DynamicObjectCollection chartdetail = chartData["FEntity"] as DynamicObjectCollection;

            BarChartView barchart = this.View.GetControl<BarChartView>("FBarChart");


            //声明条形图数据格式
            BarChartDataEntity charActivityData = new BarChartDataEntity();
            //设置图表标题
            charActivityData.caption = chartData["Caption"].ToString();
            charActivityData.xAxisName = chartData["xAxisName"].ToString();
            charActivityData.yAxisName = chartData["yAxisName"].ToString();
            //处理准备的图表数据内容
            foreach (DynamicObject record in chartdetail)
            {
                ChartDataDetail charActivityDataItem = new ChartDataDetail();
                charActivityDataItem.categoryName = record["xValue"].ToString();
                // The unboxing cast needs yValue to be stored exactly as a decimal; any other
                // numeric type would throw InvalidCastException.
                charActivityDataItem.categoryvalue = (decimal)record["yValue"];
                // Values above 4000 get a display label and a tooltip text; at 4000 or below, for
                // example 3500, both stay unset.
                if (charActivityDataItem.categoryvalue > 4000)
                {
                    charActivityDataItem.displayValue = ResManager.LoadKDString("满足","0021179030027327", SubSystemType.MOB);
                    charActivityDataItem.toolText = ResManager.LoadKDString("大于4000，满足需求","0021179030027328", SubSystemType.MOB);
                }

                charActivityData.objectData.Add(charActivityDataItem);
            }
            

            //增加趋势线
            TrendLine trendLine = new TrendLine("3000",ResManager.LoadKDString("平均值:3K","0021179030027329", SubSystemType.MOB), true);
            charActivityData.TrendLine = trendLine;

            //绑定视图和图表数据
            barchart.SetItems(charActivityData);

        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // A click reloads the record, so changes to the stored chart data appear without
            // reopening the form.
            BindChart();
        }
        private List<ListViewGroupItem> _listItem = new List<ListViewGroupItem>();
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();
    }
}
