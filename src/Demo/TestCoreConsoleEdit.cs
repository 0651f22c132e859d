/*
 * A mobile demo form plug-in that reacts to button clicks, data binding, tab changes and edits of
 * FText. Every button click sets FDecimal to 5000 and moves focus to that field. After binding,
 * FButton1 gets an icon. A change to FText sets an icon on FButton and an image on FButton1. Two
 * private helpers build client data: one asks the client to open a URL window, and one fills a pie
 * chart into list entry rows and a header field.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    [Description("移动签到演示表单插件")]
    public class TestCoreConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Index of the tab selected last, updated by TabItemSelectedChange; it starts at 0.
        /// </summary>
        int selectedIndex = 0;
        public override void ButtonClick(ButtonClickEventArgs e)
        {
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // No button key is checked, so a click on any button overwrites FDecimal with 5000.
            Model.SetValue("FDecimal", 5000d);
            View.GetControl("FDecimal").SetFocus();

        }

        public override void AfterCreateNewData(EventArgs e)
        {
            
        }
        public override void AfterBindData(EventArgs e)
        {
            this.View.GetControl<Button>("FButton1").SetIconUrl("addLink.png");
        }
        private void OpenUrlWindow()
        {
            var actionArgs = new JSONArray();
            var urlArgs = new JSONObject();
            string strUrl = KDConfiguration.Current.KingdeeUrl;
            // The final character is cut off whatever it is, so the configured URL has to end with
            // the character that should go, and an empty URL would make Substring throw.
            strUrl = strUrl.Substring(0, strUrl.Length - 1);
            urlArgs.Put("url", strUrl);//在线用户需配置域名列表 地址后边不能有/
            urlArgs.Put("title", "title");
            urlArgs.Put("urltitle", "urltitle");
            actionArgs.Add(urlArgs);
            // The client receives a one-element JSON array whose object carries url, title and
            // urltitle.
            View.AddAction("openUrlWindow", actionArgs);
            Model.SetValue("FText", "FText");
            View.UpdateView("FText");
        }
        public override void TabItemSelectedChange(TabItemSelectedChangeEventArgs e)
        {
            selectedIndex = e.TabIndex;
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            // The key is compared without regard to case, so "ftext" also triggers the icon
            // changes.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FText"))
            {
                this.View.GetControl<Button>("FButton").SetIconUrl("addLink.png");
                this.View.GetControl<Button>("FButton1").SetImageUrl("addLink.png");
            }
        }


        private void FillPieChartData()
        {
            
            var chartData = new PieChartData();
            chartData.title.show = false;
            var customerNames = new List<string>() { "电商客户", "商超客户", "品牌客户", "其他客户", "品牌客户2" };
            var percents = new List<decimal>() { 32, 22, 28, 18, 15 };
            var legend = new Legend();
            legend.show = true;
            legend.orient = "horizontal";
            legend.x = "center";
            legend.y = "bottom";
            legend.data = customerNames;
            chartData.legend = legend;
            var series = new PieChartSeries();
            // The bound of 5 matches the length of both lists; adding a customer name means adding
            // a percent and raising this bound, or the indexing fails.
            for (int i = 0; i < 5; i++)
            {
                var item = new PieChartSeriesItem();
                item.value = percents[i];
                item.name = customerNames[i];
                series.data.Add(item);
            }
            chartData.series.Add(series);

            // Each CreateNewEntryRow appends a row and the same chart object goes into rows 0, 1
            // and 2; those indexes only hit the new rows when the entry starts empty.
            this.Model.CreateNewEntryRow("FMobileListViewEntity");
            this.Model.SetValue("FPieChartField", chartData, 0);
            this.Model.CreateNewEntryRow("FMobileListViewEntity");
            this.Model.SetValue("FPieChartField", chartData, 1);

            this.Model.CreateNewEntryRow("FMobileListViewEntity");
            this.Model.SetValue("FPieChartField", chartData, 2);
            // Without a row index the value goes to the header field FPieChartField1, which shares
            // the chart object with the three rows.
            this.Model.SetValue("FPieChartField1", chartData);

        
        }
    }
}
