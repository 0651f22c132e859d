/*
 * Sets up three wheel controls once data is bound: a country list, a year range and a date range.
 * Each finished scroll is copied into a text field. The country and year handlers turn the
 * selected index back into a value, so their list and offset must match what AfterBindData sets.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn.Args;
using System;
using System.ComponentModel;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 滚动选择器测试插件
    /// </summary>
    [Description("滚动选择器测试插件")]
    public class TestWheelEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Backing list for the FCountry wheel; the scroll handler indexes it with the selected
        /// item, so it must stay the same array passed to SetItemsValue.
        /// </summary>
        string[] _countries = new string[] { "USA", "Canada", "Ukraine", "France", "China", "Japan", "Russa", "Korae", "HongKong", "Sinpore", "MD" };

        /// <summary>
        /// 绑定完数据时触发。
        /// 支持版本：V5.2.0
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // 滚动选择器控件
            WheelSelector countryWheelSelector = this.View.GetControl<WheelSelector>("FCountry");
            countryWheelSelector.SetVisibleItems(3);
            countryWheelSelector.SetItemsValue(_countries);
            // Index 2 starts the wheel on "Ukraine".
            countryWheelSelector.SetCurrentItem(2);

            // 滚动选择器控件
            WheelSelector yearWheelSelector = this.View.GetControl<WheelSelector>("FYear");
            // The minimum 1983 is also the offset used in WheelSelectorScrollingFinished; starting
            // item 10 therefore shows 1993.
            yearWheelSelector.SetItemsMinAndMaxValue(1983, 2033);
            yearWheelSelector.SetVisibleItems(3);
            yearWheelSelector.SetCurrentItem(10);
            yearWheelSelector.SetLable(ResManager.LoadKDString("年","0021179030027335", SubSystemType.FORM));

            //日期滚动条控件
            WheelDate wheelDate = this.View.GetControl<WheelDate>("FWheelDate");
            wheelDate.SetStartYear(1970);
            wheelDate.SetEndYear(2050);
        }

        /// <summary>
        /// 滚动选择的事件
        /// 支持版本：V5.2.0
        /// </summary>
        /// <param name="e"></param>
        public override void WheelSelectorScrollingFinished(WheelSelectorScrollingFinishedEventArgs e)
        {
            base.WheelSelectorScrollingFinished(e);

            // ToUpper makes the key comparison case-insensitive.
            if (e.Key.ToUpper() == "FCOUNTRY")
            {
                this.View.Model.SetValue("FTxtCountry", _countries[e.CurrentItem]);
                this.View.UpdateView("FTxtCountry");
            }
            else if (e.Key.ToUpper() == "FYEAR")
            {
                // Item index plus 1983 gives the year: index 0 is 1983 and index 50 is 2033.
                this.View.Model.SetValue("FTxtYear", (1983 + e.CurrentItem).ToString());
                this.View.UpdateView("FTxtYear");
            }
        }

        /// <summary>
        /// 日期滚动加载完毕
        /// 支持版本4.2.0
        /// </summary>
        /// <param name="e"></param>
        public override void WheelDateScrollingFinished(WheelDateScrollingFinishedEventArgs e)
        {
            base.WheelDateScrollingFinished(e);

            if (e.Key.ToUpper() == "FWHEELDATE")
            {
                // Writes the chosen date from the event straight into FTxtDate.
                this.View.Model.SetValue("FTxtDate", e.CurrentDate);
                this.View.UpdateView("FTxtDate");
            }
        }
    }
}
