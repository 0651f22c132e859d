/*
 * After binding, turns the first Test_MOB_ChartData record into a point-line chart on
 * FPointLineChart. Caption and axis names come from the record header, and each FEntity row
 * becomes one point named by xValue with value yValue, kept in stored order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("点线图测试插件")]
    public class TestPointLineEdit : AbstractDynamicFormPlugIn
    {
        #region 参数

        private List<ListViewGroupItem> _listItem = new List<ListViewGroupItem>();
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();

        #endregion

        public override void AfterBindData(EventArgs e)
        {
            BindChart();
        }

        private void BindChart()
        {
            var records = BusinessDataServiceHelper.Load(View.Context, "Test_MOB_ChartData");
            var dy = records.FirstOrDefault();
            // With no record the method returns before SetItems is called.
            if (dy == null)
            {
                return;
            }

            var entryEntity = dy["FEntity"] as DynamicObjectCollection;
            var chart = this.View.GetControl<ChartView>("FPointLineChart");

            var chartData = new ChartDataEntity();
            // ToString on Caption and the axis fields throws if any of them is null.
            chartData.caption = dy["Caption"].ToString();
            chartData.xAxisName = dy["xAxisName"].ToString();
            chartData.yAxisName = dy["yAxisName"].ToString();
            // Unlike the ranking chart, nothing is sorted or capped: ten rows give ten points.
            // Each yValue must be a boxed decimal or the cast throws.
            foreach (var item in entryEntity)
            {

                chartData.objectData.Add(new ChartDataDetail
                {
                    categoryName = item["xValue"].ToString(),
                    categoryvalue = (decimal)item["yValue"]
                });
            }

            chart.SetItems(chartData);
        }
    }
}
