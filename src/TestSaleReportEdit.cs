/*
 * Drives a mobile sales report: the report's load SQL is limited to the current user, a button
 * sets the year field to the current year and reloads the table, and clicking a table row draws a
 * histogram of that order's amounts. A row click re-queries all sale order rows, collects the
 * distinct order ids, and uses the clicked row index to pick one id. The mapping only holds while
 * the table rows line up with that id list.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.EntityElement;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.QingAnalysis;
using Kingdee.BOS.Core.Metadata.QingAnalysis.Element;
using Kingdee.BOS.Core.Metadata.QingAnalysis.Enum;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [System.ComponentModel.Description("移动销售报表测试")]
    public class TestSaleReportEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Rows from the last query, replaced on every row click.
        /// </summary>
        DynamicObjectCollection _data;
        /// <summary>
        /// Distinct order ids from _data; a table row index is used directly as an index into this
        /// list.
        /// </summary>
        List<int> _ids;
        public override void AfterCreateNewData(EventArgs e)
        {
        }

        public override void TableFieldRowClick(TableFieldRowClickEventArgs e)
        {
            // The query must run first, because SetChartData reads both _data and _ids.
            GetSaleData();
            SetChartData(e.Row);
        }



        private void SetChartData(int row)
        {
            // A row index at or beyond the number of distinct ids throws here.
            int id = _ids[row];

            // Every queried row with this id adds one value, in query order. An id with four rows
            // gives four bars, matching the four quarter labels below.
            List<decimal> amounts1 = _data.Where(t => Convert.ToInt32(t["FID"]) == id).Select(t => Convert.ToDecimal(t["F_AH_Amount2"])).ToList();

            HistogramChartData data = new HistogramChartData();
            Title title = new Title();
            title.show = true;
            title.text = "销售额";
            title.textAlign = "left";
            title.subtext = "";
            title.x = "left";
            title.y = "top";
            data.title = title;

            Legend legend = new Legend();
            legend.show = false;
            data.legend = legend;


            data.xAxis.data = new List<string> { "一季度", "二季度", "三季度", "四季度" };
            data.xAxis.axisLabel.textStyle.color = "#6d7073";
            data.yAxis.axisLabel.textStyle.color = "#6d7073";
            var amountSeries1 = new HistogramChartSeries
            {
                name = "金额",
                data = amounts1
            };
            amountSeries1.itemStyle.normal.color = new List<string>() { "#9f93f9", "#ffd16f", "#5acde0", "#fc7b5d" };

            data.series.Add(amountSeries1);


            this.Model.SetValue("F_AH_HistogramChartField", data);
        }

        private void GetSaleData()
        {
            // No filter is set on this query, so it reads rows for all orders on the form.
            QueryBuilderParemeter queryBuilder = new QueryBuilderParemeter();
            queryBuilder.FormId = "AH_SaleOrder";
            queryBuilder.SelectItems.Add(new SelectorItemInfo("FID"));
            queryBuilder.SelectItems.Add(new SelectorItemInfo("F_AH_COMBO3"));
            queryBuilder.SelectItems.Add(new SelectorItemInfo("F_AH_Combo1"));
            queryBuilder.SelectItems.Add(new SelectorItemInfo("F_AH_Amount2"));

            _data = Kingdee.BOS.ServiceHelper.QueryServiceHelper.GetDynamicObjectCollection(this.Context, queryBuilder);

            // Distinct drops repeated ids, so an order with several rows appears once.
            _ids = _data.Select(t => Convert.ToInt32(t["FID"])).Distinct().ToList();
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // The key comparison ignores case.
            if (e.Key.ToUpperInvariant() == "FYEAR")
            {
                string year = DateTime.Now.Year.ToString();
                this.Model.SetValue("FYear", year);
                this.View.ReLoadReportData("FTableField");
            }
        }

        public override void BeforeLoadReportData(BeforeLoadReportDataEventArgs e)
        {
            // The clause begins with And, so it extends a condition already in the report SQL; the
            // user id is inserted into the text as a number.
            e.SQL += string.Format(" And FSALERID = {0}",this.Context.UserId);
        }
    }
}
