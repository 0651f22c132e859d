/*
 * Fills a chart control named FHistogram once the form has bound its data, using the first record
 * of the test chart-data form. That record's caption and axis names set the chart's text, and each
 * row of its FEntity collection becomes one category with a decimal value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试柱状图表
    /// 只能看视图插件能否生效
    /// </summary>
    [Description("柱状图测试插件")]
    public class TestHistogramEdit : AbstractDynamicFormPlugIn
    {

        private List<ListViewGroupItem> _listItem = new List<ListViewGroupItem>();
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();
        #region 事件处理

        public override void AfterBindData(EventArgs e)
        {
            this.BindChart();
        }

        #endregion

        #region 绑定数据
        private void BindChart()
        {
            // Loads without ids or a filter and keeps only the first record; when none comes back,
            // the chart is left empty.
            var data = BusinessDataServiceHelper.Load(this.View.Context, "Test_MOB_ChartData", null, null)?.FirstOrDefault();
            if (data == null) return;
            var entity = data["FEntity"] as DynamicObjectCollection;
            ChartView histogram = this.View.GetControl<ChartView>("FHistogram");

            ChartDataEntity chartDataEntity = new ChartDataEntity();
            chartDataEntity.caption = data["Caption"].ToString();
            chartDataEntity.xAxisName = data["xAxisName"].ToString();
            chartDataEntity.yAxisName = data["yAxisName"].ToString();
            // Each row's xValue becomes the category name, and yValue is cast to decimal, so it
            // must hold a decimal.
            foreach (var item in entity)
            {
                chartDataEntity.objectData.Add(new ChartDataDetail()
                {
                    categoryName = item["xValue"].ToString(),
                    categoryvalue = (decimal)item["yValue"]
                });
            }
            // The filled entity is handed to the chart in one call, after all rows have been
            // added.
            histogram.SetItems(chartDataEntity);
        }
        #endregion
    }
}
