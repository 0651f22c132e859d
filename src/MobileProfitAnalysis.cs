/*
 * Drives a mobile sales-profit chart form. On creation it fills a point-line chart with the month
 * figures, highlights the month button and fills a three-entry combo. ButtonClick moves the
 * highlight from the previously stored button to the clicked one. It then rebuilds the chart from
 * the hard-coded cost, revenue and target figures chosen by the button key, and refreshes both
 * buttons and the chart. lastButtonKey is the only state the two handlers share. SetChartData is
 * where the chart object is built and written into the FPointLineChartField model value.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using System.ComponentModel;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Kingdee.BOS.Mobile.Metadata;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
	/// <summary>
	/// 经营利润分析
	/// </summary>
	[Description("经营利润分析")]
    public class MobileProfitAnalysis : AbstractMobilePlugin
    {
        /// <summary>
        /// Key of the currently highlighted button. It is empty until AfterCreateNewData sets it,
        /// and ButtonClick reads it to reset the previous button's colours.
        /// </summary>
        private string lastButtonKey = String.Empty;

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);

            // These are the same four figures per series as the FBTNMONTH branch of ButtonClick,
            // so a new form opens on the month view. Each list holds one value per x-axis label,
            // from 9月 to 12月.
            List<decimal> monthCost = new List<decimal> { 1600, 3800, 900, 2000 };
            List<decimal> monthRevenue = new List<decimal> { 6000, 8000, 4500, 7000 };
            List<decimal> monthTarget = new List<decimal> { 7200, 9800, 8500, 10600 };
            SetChartData(monthCost, monthRevenue, monthTarget);

            //设置默认按钮
            View.GetControl("FBtnMonth").SetCustomPropertyValue("forecolor", "255,255,255");
            View.GetControl("FBtnMonth").SetCustomPropertyValue("backcolor", "83,169,252");
            // Recording the key here lets the first ButtonClick reset the month button's colours
            // before it highlights the clicked one.
            lastButtonKey = "FBtnMonth";


            // All three buttons get the same border colour once here. ButtonClick changes only the
            // fore and back colours, so the borders never change after this.
            View.GetControl("FBtnMonth").SetCustomPropertyValue("borderColor", "134,186,235");
            View.GetControl("FBtnQuarter").SetCustomPropertyValue("borderColor", "134,186,235");
            View.GetControl("FBtnYear").SetCustomPropertyValue("borderColor", "134,186,235");

            var comboField = View.GetControl<ComboFieldEditor>("FCombo");
            var comboItems = new List<EnumItem>();
            var combos = new string[] { "集团", "部门", "个人" };
            // EnumId and Value are both the loop index as a string, which gives items "0", "1" and
            // "2" in the order of combos.
            for (int i = 0; i < 3; i++)
            {
                var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                enumItem.EnumId = i.ToString();
                enumItem.Value = i.ToString();
                enumItem.Caption = new LocaleValue(combos[i]);
                comboItems.Add(enumItem);
            }
            comboField.SetComboItems(comboItems);
            // The items are installed before the value is set, so the default "0" matches the
            // first offered item.
            View.Model.SetValue("FCombo", comboItems[0].Value);
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // The previous button is reset before the clicked one is highlighted. If the same
            // button is clicked twice, both keys are equal and the highlight runs last, so the
            // button stays highlighted.
            View.GetControl(lastButtonKey).SetCustomPropertyValue("forecolor", "83,169,252");
            View.GetControl(lastButtonKey).SetCustomPropertyValue("backcolor", "238, 242, 252");
            View.GetControl(e.Key).SetCustomPropertyValue("forecolor", "255,255,255");
            View.GetControl(e.Key).SetCustomPropertyValue("backcolor", "83,169,252");

            // The old key is saved before lastButtonKey is overwritten, because the un-highlighted
            // button still needs a view refresh at the end.
            string previousButtonKey = lastButtonKey;
            lastButtonKey = e.Key;
            // Each branch passes four-value cost, revenue and target lists. A key that matches no
            // case leaves the chart value as it was, although the colours have already been
            // swapped above.
            switch (e.Key)
            {
                case "FBTNMONTH":
                    List<decimal> monthCost = new List<decimal> { 1600, 3800, 900, 2000 };
                    List<decimal> monthRevenue = new List<decimal> { 6000, 8000, 4500, 7000 };
                    List<decimal> monthTarget = new List<decimal> { 7200, 9800, 8500, 10600 };
                    SetChartData(monthCost, monthRevenue, monthTarget);
                    break;
                case "FBTNQUARTER":
                    List<decimal> quarterCost = new List<decimal> { 2000, 4200, 1400, 1600 };
                    List<decimal> quarterRevenue = new List<decimal> { 8000, 7200, 6000, 4600 };
                    List<decimal> quarterTarget = new List<decimal> { 10000, 7200, 9000, 8200 };
                    SetChartData(quarterCost, quarterRevenue, quarterTarget);
                    break;
                case "FBTNYEAR":
                    List<decimal> yearCost = new List<decimal> { 1800, 3200, 2300, 4600 };
                    List<decimal> yearRevenue = new List<decimal> { 7000, 5800, 8200, 6500 };
                    List<decimal> yearTarget = new List<decimal> { 8500, 11000, 7200, 9400 };
                    SetChartData(yearCost, yearRevenue, yearTarget);
                    break;


            }

            // The colour changes and the new chart value reach the client only through these
            // refreshes: the clicked button, the previous one and the chart field.
            View.UpdateView(e.Key);
            View.UpdateView(previousButtonKey);
            View.UpdateView("FPointLineChartField");
        }



        /// <summary>
        /// A fresh PointLineChartData is built on every call, so nothing from an earlier data set
        /// carries over. data1 is cost, data2 is revenue and data3 is target; each needs four
        /// values to line up with the four x-axis labels.
        /// </summary>
        private void SetChartData(List<decimal> data1, List<decimal> data2, List<decimal> data3)
        {

            var chartData = new PointLineChartData();
            #region 图表标题

            chartData.title = new Title()
            {
                show = true,
                text = "万PCS",
                textAlign = "left",
                subtext = "",
                x = "left",
                y = "top"
            };

            #endregion

            #region 图例数据

            chartData.legend.show = true;
            chartData.legend.x = "center";
            chartData.legend.y = "bottom";
            chartData.legend.data = new List<string> { "销售目标", "销售收入", "销售成本" };

            #endregion

            #region 横纵坐标

            chartData.xAxis.data = new List<string> { "9月", "10月", "11月", "12月" };

            chartData.xAxis.axisLabel.textStyle.color = "#6d7073";
            chartData.yAxis.axisLabel.textStyle.color = "#6d7073";
            chartData.grid.x = "8%";
            chartData.grid.x2 = "5%";
            chartData.grid.y = "5%";

            #endregion

            #region 数据项

            var line1 = new PointLineChartSeries
            {
                name = "销售成本",
                data = data1,
            };
            var line2 = new PointLineChartSeries
            {
                name = "销售收入",
                data = data2 //折线图所需数据
            };
            // Series are added in the order revenue, cost, target, while the legend lists target,
            // revenue, cost. Each series name equals one legend entry.
            chartData.series.Add(line2);
            chartData.series.Add(line1);
            var line3 = new PointLineChartSeries
            {
                name = "销售目标",
                data = data3 //折线图所需数据
            };
            chartData.series.Add(line3);
            // Storing the chart in the model field is what publishes it. ButtonClick then
            // refreshes FPointLineChartField so the client redraws it.
            this.Model.SetValue("FPointLineChartField", chartData);

            #endregion
        }

    }

}
