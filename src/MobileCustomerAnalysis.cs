/*
 * Drives a pie chart of sales by customer category, with four period buttons that act as a
 * single-choice tab bar. On creation it draws the first data set, highlights the day button and
 * records it in lastButtonKey. Each click resets the recorded button, highlights the clicked one,
 * picks a fixed set of five values by key and rebuilds the chart. SetChartData pairs the values by
 * position with the category names, builds one pie series and stores it in the chart field, which
 * ButtonClick then redraws.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("客户类别销售分析")]
    public class MobileCustomerAnalysis : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            // Same values as the day case in ButtonClick, so the first view matches a click on the
            // day button.
            SetChartData(new List<decimal> { 32, 22, 28, 18, 15 });
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("forecolor", "255,255,255");
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("backcolor", "83,169,252");
            // Must be set before any click, because ButtonClick resets the control named by this
            // key.
            lastButtonKey = "FBtnDay";
            // All four buttons share one border colour; only the fore and back colours change on
            // click.
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("borderColor", "134,186,235");
            this.View.GetControl("FBtnMonth").SetCustomPropertyValue("borderColor", "134,186,235");
            this.View.GetControl("FBtnQuarter").SetCustomPropertyValue("borderColor", "134,186,235");
            this.View.GetControl("FBtnYear").SetCustomPropertyValue("borderColor", "134,186,235");
        }
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // The previous button is reset first and then the clicked one is highlighted; clicking
            // the same button twice leaves it highlighted.
            this.View.GetControl(lastButtonKey).SetCustomPropertyValue("forecolor", "83,169,252");
            this.View.GetControl(lastButtonKey).SetCustomPropertyValue("backcolor", "238, 242, 252");
            this.View.GetControl(e.Key).SetCustomPropertyValue("forecolor", "255,255,255");
            this.View.GetControl(e.Key).SetCustomPropertyValue("backcolor", "83,169,252");
            // The old key is kept so that the reset button is redrawn below.
            string previousButtonKey = lastButtonKey;
            lastButtonKey = e.Key;
            // The case labels are upper case and the switch is case-sensitive; a key matching none
            // leaves the chart data as it was, while the buttons are still recoloured and redrawn.
            switch (e.Key)
            {
                case "FBTNDAY":
                    {
                        SetChartData(new List<decimal> { 32, 22, 28, 18, 15 });
                        break;
                    }
                case "FBTNMONTH":
                    {
                        SetChartData(new List<decimal> { 28, 15, 18, 22, 32 });
                        break;
                    }
                case "FBTNQUARTER":
                    {
                        SetChartData(new List<decimal> { 18, 32, 15, 28, 22 });
                        break;
                    }
                case "FBTNYEAR":
                    {
                        SetChartData(new List<decimal> { 15, 28, 32, 18, 22 });
                        break;
                    }
            }

            // Both the newly highlighted button and the reset one are redrawn.
            this.View.UpdateView(e.Key);
            this.View.UpdateView(previousButtonKey);
            this.View.UpdateView("FPieChartField");
        }
        /// <summary>
        /// Key of the currently highlighted button, shared by AfterCreateNewData and ButtonClick.
        /// </summary>
        private string lastButtonKey = string.Empty;

        /// <summary>
        /// Legend entries and slice names; their order fixes which value in a list belongs to which
        /// slice.
        /// </summary>
        private List<string> category = new List<string> { "电商客户", "商超客户", "品牌客户", "其他客户", "品牌客户2" };
        private void SetChartData(List<decimal> values)
        {
            PieChartData singlePieChatData = new PieChartData();
            singlePieChatData.title.show = false;
            singlePieChatData.legend = new Legend
            {
                show = true,
                orient = "horizontal",
                x = "center",
                y = "bottom",
                data = category
            };
            PieChartSeries pieChartSeries = new PieChartSeries();
            // Centre and the two radii are given as percentages of the chart area.
            pieChartSeries.center = new string[] { "50%", "40%" };
            pieChartSeries.radius = new string[] { "40%", "60%" };

            // Reads exactly five values, one per category; a shorter list throws
            // ArgumentOutOfRangeException and extra values are ignored. For example {32, 22, 28,
            // 18, 15} gives the first category 32 and the fifth 15.
            for (int j = 0; j < 5; j++)
            {
                PieChartSeriesItem item = new PieChartSeriesItem();
                item.value = values[j];
                item.name = category[j];
                pieChartSeries.data.Add(item);
            }
            singlePieChatData.series.Add(pieChartSeries);
            // Storing the chart object in the field does not redraw it; ButtonClick follows with
            // UpdateView on this field.
            this.Model.SetValue("FPieChartField", singlePieChatData);
        }
    }

}
