/*
 * After the form binds, loads the first Test_MOB_ChartData record and copies every row of its
 * FEntity collection into the FPieChart control as category/value pairs. Rows keep their stored
 * order with no sorting or limit, and the caption and axis names come from the record header.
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
    [Description("饼图测试插件")]
    public class TestPieEdit : AbstractDynamicFormPlugIn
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
            if (dy == null)
            {
                // When the load returns no record, SetItems is never called.
                return;
            }

            // FEntity must be a DynamicObjectCollection and each yValue a boxed decimal, otherwise
            // the loop or the unboxing cast throws.
            var entryEntity = dy["FEntity"] as DynamicObjectCollection;
            var chart = this.View.GetControl<ChartView>("FPieChart");

            var chartData = new ChartDataEntity();
            // ToString on Caption or either axis name throws if that header value is null.
            chartData.caption = dy["Caption"].ToString();
            chartData.xAxisName = dy["xAxisName"].ToString();
            chartData.yAxisName = dy["yAxisName"].ToString();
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
