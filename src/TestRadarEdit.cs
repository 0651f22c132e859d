/*
 * After binding, loads the first Test_MOB_ChartData record and hands every FEntity row to the
 * FRadarChart control as an xValue/yValue pair in stored order. The header caption and axis names
 * go with them.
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
    [Description("雷达图测试插件")]
    public class TestRadarEdit : AbstractDynamicFormPlugIn
    {
        public override void AfterBindData(EventArgs e)
        {
            BindChart();
        }

        private void BindChart()
        {
            var records = BusinessDataServiceHelper.Load(View.Context, "Test_MOB_ChartData");
            var dy = records.FirstOrDefault();
            // Returns before SetItems is called when no record exists.
            if (dy == null)
            {
                return;
            }

            var entryEntity = dy["FEntity"] as DynamicObjectCollection;
            var chart = this.View.GetControl<ChartView>("FRadarChart");

            var chartData = new ChartDataEntity();
            // The header fields must be non-null, since ToString on a missing value throws.
            chartData.caption = dy["Caption"].ToString();
            chartData.xAxisName = dy["xAxisName"].ToString();
            chartData.yAxisName = dy["yAxisName"].ToString();

            var categoryLst = new List<string>();
            var categoryvalueLst = new List<decimal>();
            // Each yValue is unboxed straight to decimal, so the stored field must hold a decimal.
            // A null FEntity collection throws here.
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
