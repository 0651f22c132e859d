/*
 * Draws a five-bar sales ranking on the FHistogram chart from the first Test_MOB_ChartData record,
 * ranking its FEntity rows by yValue, and shows the five highest on bind. The FBtnFirst5 and
 * FBtnLast5 buttons set isFirst5 and restyle both buttons and the FLblSort label in ButtonClick.
 * AfterButtonClick then reads that flag, reloads the record and redraws the chart, so the flag has
 * to be set before the redraw runs.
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
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("销售排名柱状图测试")]
    public class TestSellRating : AbstractMobilePlugin
    {
        //是前5还是后5
        private bool isFirst5 = true;

        #region 参数

        private List<ListViewGroupItem> _listItem = new List<ListViewGroupItem>();
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();

        #endregion

        #region 事件

        public override void AfterBindData(EventArgs e)
        {
            // The first display is always the top five, because BindChart sorts descending
            // whatever isFirst5 holds.
            BindChart();
        }

        /// <summary>
        /// Only the two ranking buttons are handled, matched case-insensitively through
        /// ToUpperInvariant. This changes state and appearance but leaves the chart to
        /// AfterButtonClick, and other keys go straight to the base handler.
        /// </summary>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // 判断按钮标识
            if (e.Key.ToUpperInvariant() == "FBTNFIRST5")
            {
                //前5
                isFirst5 = true;
                // The highlight and plain colors are swapped so only the pressed button looks
                // selected. Each control is pushed with UpdateView before the whole view
                // refreshes.
                this.View.GetControl("FBtnFirst5").ControlAppearance.BackColor = "255,77,188,240";
                this.View.GetControl("FBtnFirst5").ControlAppearance.TextColor = "255,255,255,255";
                this.View.GetControl("FBtnLast5").ControlAppearance.BackColor = "255,255,255,255";
                this.View.GetControl("FBtnLast5").ControlAppearance.TextColor = "255,0,0,0";
                this.View.Model.SetValue("FLblSort", "销售排名 前五名");
                this.View.UpdateView("FBtnFirst5");
                this.View.UpdateView("FBtnLast5");
                this.View.UpdateView("FLblSort");
                this.View.Refresh();
            }
            else if (e.Key.ToUpperInvariant() == "FBTNLAST5")
            {
                //后5
                isFirst5 = false;
                this.View.GetControl("FBtnFirst5").ControlAppearance.BackColor = "255,255,255,255";
                this.View.GetControl("FBtnFirst5").ControlAppearance.TextColor = "255,0,0,0";
                this.View.GetControl("FBtnLast5").ControlAppearance.BackColor = "255,77,188,240";
                this.View.GetControl("FBtnLast5").ControlAppearance.TextColor = "255,255,255,255";
                this.View.Model.SetValue("FLblSort", "销售排名 后五名");
                this.View.UpdateView("FBtnFirst5");
                this.View.UpdateView("FBtnLast5");
                this.View.UpdateView("FLblSort");
                this.View.Refresh();
            }
            base.ButtonClick(e);
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // The record is reloaded on every press rather than reusing earlier data. If no record
            // exists, the method returns early and SetItems is not called.
            if (e.Key.ToUpperInvariant() == "FBTNFIRST5" || e.Key.ToUpperInvariant() == "FBTNLAST5")
            {
                var list = BusinessDataServiceHelper.Load(View.Context, "Test_MOB_ChartData");
                var dy = list.FirstOrDefault();
                if (dy == null)
                {
                    return;
                }
                // FEntity must hold a DynamicObjectCollection and every yValue a boxed decimal. A
                // null collection or another numeric type makes the sort throw.
                var entryEntity = dy["FEntity"] as DynamicObjectCollection;
                var chart = this.View.GetControl<ChartView>("FHistogram");
                var chartData = new ChartDataEntity();
                chartData.caption = dy["Caption"].ToString();
                chartData.xAxisName = dy["xAxisName"].ToString();
                chartData.yAxisName = dy["yAxisName"].ToString();
                if (!isFirst5)
                {
                    int checkCount = 0;
                    // Ascending order plus the stop at five gives the five lowest. Example:
                    // yValues 10, 50, 30, 20, 40, 60 yield bars 10, 20, 30, 40, 50, lowest first.
                    // OrderBy is stable, so ties keep their entry order.
                    var asc = entryEntity.OrderBy(p => (decimal)p["yValue"]);
                    foreach (var item in asc)
                    {
                        chartData.objectData.Add(new ChartDataDetail
                        {
                            categoryName = item["xValue"].ToString(),
                            categoryvalue = (decimal)item["yValue"]
                        });
                        checkCount++;
                        // With fewer than five rows the counter never reaches five and every row
                        // is added. An empty collection leaves objectData empty.
                        if (checkCount == 5)
                        {
                            break;
                        }
                    }
                    chart.SetItems(chartData);
                }
                else
                {
                    // This branch takes the top five in descending order.
                    int checkCount = 0;
                    // With the same example values this yields 60, 50, 40, 30, 20, highest first.
                    var desc = entryEntity.OrderByDescending(p => (decimal)p["yValue"]);
                    foreach (var item in desc)
                    {
                        chartData.objectData.Add(new ChartDataDetail
                        {
                            categoryName = item["xValue"].ToString(),
                            categoryvalue = (decimal)item["yValue"]
                        });
                        checkCount++;
                        if (checkCount == 5)
                        {
                            break;
                        }
                    }
                    chart.SetItems(chartData);

                }
            }

            base.AfterButtonClick(e);
        }

        #endregion

        #region 方法

        /// <summary>
        /// Only AfterBindData calls this. It repeats the descending branch of AfterButtonClick, so
        /// a change to the ranking rule has to be made in both places.
        /// </summary>
        private void BindChart()
        {
            var list = BusinessDataServiceHelper.Load(View.Context, "Test_MOB_ChartData");
            var dy = list.FirstOrDefault();
            if (dy == null)
            {
                return;
            }

            var entryEntity = dy["FEntity"] as DynamicObjectCollection;
            var chart = this.View.GetControl<ChartView>("FHistogram");
            var chartData = new ChartDataEntity();
            chartData.caption = dy["Caption"].ToString();
            chartData.xAxisName = dy["xAxisName"].ToString();
            chartData.yAxisName = dy["yAxisName"].ToString();
            int checkCount = 0;

            var desc = entryEntity.OrderByDescending(p => (decimal)p["yValue"]);
            foreach (var item in desc)
            {
                chartData.objectData.Add(new ChartDataDetail
                {
                    categoryName = item["xValue"].ToString(),
                    categoryvalue = (decimal)item["yValue"]
                });
                checkCount++;
                if (checkCount == 5)
                {
                    break;
                }
            }
            chart.SetItems(chartData);
        }
        #endregion
    }
}
