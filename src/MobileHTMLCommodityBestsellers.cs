/*
 * Shows a bar chart of six products, with period buttons that swap the data set and a detail panel
 * that fills in when a bar is clicked. lastButtonKey holds the highlighted button: it is set on
 * creation and moved on each click, where the old button is reset and the new one highlighted
 * before the chart is rebuilt. SetChartData wraps a value list in a single series with one colour
 * per bar and stores it in the chart field. ChartFieldClick uses the clicked bar's index to read
 * two fixed arrays and writes formatted text into five data-object fields, each of which is then
 * redrawn.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("商品畅销排行")]
    public class MobileHTMLCommodityBestsellers : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // Six values, one per x-axis label in SetChartData; the list matches the day case in
            // ButtonClick.
            SetChartData(new List<decimal> { 3.55M, 4.8M, 2.3M, 3.1M, 1.6M, 4.1M });
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("forecolor", "255,255,255");
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("backcolor", "83,169,252");
            lastButtonKey = "FBtnDay";
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("borderColor", "134,186,235");
            // Only the day button gets an explicit border width.
            this.View.GetControl("FBtnDay").SetCustomPropertyValue("borderWidth", 1);
            this.View.GetControl("FBtnMonth").SetCustomPropertyValue("borderColor", "134,186,235");
            this.View.GetControl("FBtnQuarter").SetCustomPropertyValue("borderColor", "134,186,235");
            this.View.GetControl("FBtnYear").SetCustomPropertyValue("borderColor", "134,186,235");
        }
        /// <summary>
        /// Key of the highlighted button; AfterCreateNewData gives it a real control key before any
        /// ButtonClick reads it.
        /// </summary>
        private string lastButtonKey = string.Empty;

        private void SetChartData(List<decimal> value)
        {
            HistogramChartData singleHistogramChatData = new HistogramChartData();
            singleHistogramChatData.title = new Title
            {
                show = true,
                text = "万PCS",
                textAlign = "left",
                subtext = "",
                x = "left",
                y = "top"
            };
            singleHistogramChatData.legend = new Legend { show = false };
            // Category labels; the nth value of the series is drawn over the nth label.
            singleHistogramChatData.xAxis.data = new List<string> { "柏氏", "白晳", "纯新", "柏雅", "专供", "翡翠佳人" };
            singleHistogramChatData.xAxis.axisLabel.textStyle.color = "#6d7073";
            singleHistogramChatData.yAxis.axisLabel.textStyle.color = "#6d7073";

            HistogramChartSeries histogramChartSeries = new HistogramChartSeries { name = "商品" };
            histogramChartSeries.data = value;
            // Bar colours, applied in the same order as the labels.
            histogramChartSeries.itemStyle.normal.color = new List<string> { "#9f93f9", "#ffd16f", "#5acde0", "#fc7b5d", "#a7a7a7", "#f38ec3" };
            singleHistogramChatData.series.Add(histogramChartSeries);
            this.Model.SetValue("FHistogramChartField", singleHistogramChatData);
        }
        /// <summary>
        /// Indexed by the clicked bar's dataIndex, so positions 0 to 5 line up with the six bars.
        /// </summary>
        decimal[] salesOrdersArray = new decimal[] { 568822M, 19233.8M, 54822M, 12715.39M, 23612.56M, 21198M, 16M };

        /// <summary>
        /// Also indexed by dataIndex, with one entry per bar.
        /// </summary>
        decimal[] deliveryRateArray = new decimal[] { 90M, 89M, 97M, 92M, 96M, 94M };

        public override void ChartFieldClick(ChartFieldClickEventArgs e)
        {

            // The click payload is used only when it is a JSON object; anything else leaves the
            // panel untouched.
            JSONObject clickInfo = e.Value as JSONObject;
            if (clickInfo != null)
            {
                // A missing dataIndex yields -1, which the next check turns into a no-op.
                int dataIndex = clickInfo.GetValue<int>("dataIndex", -1);
                if (dataIndex >= 0)
                {
                    // f1 keeps one decimal, so 19233.8 gives "￥19233.8" and 568822 gives
                    // "￥568822.0"; the same text goes into three fields.
                    string amountText = string.Format("￥{0:f1}", salesOrdersArray[dataIndex]);
                    this.Model.DataObject["SalesOrders"] = amountText;
                    this.Model.DataObject["SelectSum"] = amountText;
                    this.Model.DataObject["AmountReceivable"] = amountText;
                    // The clicked bar's dataName prefixes the title; a missing name leaves only
                    // the suffix.
                    this.Model.DataObject["SelectedTitle"] = string.Format("{0}销售跟踪", clickInfo.GetValue<string>("dataName", ""));
                    // f0 rounds to a whole number, so 90 gives "90%".
                    this.Model.DataObject["DeliveryRate"] = string.Format("{0:f0}%", deliveryRateArray[dataIndex]);
                    // Writing DataObject entries does not redraw them, so each field is updated by
                    // its control key.
                    this.View.UpdateView("FSalesOrders");
                    this.View.UpdateView("FSelectSum");
                    this.View.UpdateView("FAmountReceivable");
                    this.View.UpdateView("FSelectedTitle");
                    this.View.UpdateView("FDeliveryRate");
                }
            }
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
            // Each case reorders the same six figures; the labels are upper case and matched
            // case-sensitively.
            switch (e.Key)
            {
                case "FBTNDAY":
                    {
                        SetChartData(new List<decimal> { 3.55M, 4.8M, 2.3M, 3.1M, 1.6M, 4.1M });
                        break;
                    }
                case "FBTNMONTH":
                    {
                        SetChartData(new List<decimal> { 4.8M, 4.1M, 2.3M, 1.6M, 3.55M, 3.1M });
                        break;
                    }
                case "FBTNQUARTER":
                    {
                        SetChartData(new List<decimal> { 1.6M, 3.55M, 4.1M, 2.3M, 4.8M, 3.1M });
                        break;
                    }
                case "FBTNYEAR":
                    {
                        SetChartData(new List<decimal> { 2.3M, 1.6M, 4.8M, 3.55M, 3.1M, 4.1M });
                        break;
                    }
            }
            // Both the newly highlighted button and the reset one are redrawn.
            this.View.UpdateView(e.Key);
            this.View.UpdateView(previousButtonKey);
            this.View.UpdateView("FHistogramChartField");
        }
    }

}
