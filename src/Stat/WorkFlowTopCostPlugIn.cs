/*
 * Draws a bar chart of the eight longest workflow durations, for processes or for task handlers on
 * PC, mobile or cloud clients, over a day, a week or a month. OnInitialize reads the time span and
 * the kind of statistic from custom open parameters. AfterBindData selects the matching tab, and
 * AfterBindData and each tab change rebuild the chart through DoBindData. DoBindData stores the
 * rows it fetched in _colMaxCost, which ChartFieldClick later reads to show the full process name
 * of a clicked bar.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Mobile.Stat;
using Kingdee.BOS.Orm.Enum;
using Kingdee.BOS.ServiceFacade;
using Kingdee.BOS.BusinessEntity.Report;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns.Stat
{
    class StatConst
    {
        /// <summary>
        /// Number of top entries requested from the service; the eight series colours give each bar
        /// its own colour when all eight are present.
        /// </summary>
        public const int SelectCostCount = 8;
        /// <summary>
        /// Raw cost values are divided by this before display under titles given in hours: a cost
        /// of 150 becomes 2.5.
        /// </summary>
        public const int Divider = 60;
    }
    class StatTypeConst
    {
        /// <summary>
        /// String codes compared with the StatType open parameter after ToString, so the parameter
        /// must match these values exactly.
        /// </summary>
        public const string Proc = "1";
        public const string Assign = "2";
        public const string Mob = "3";
        public const string PC = "4";
    }
    [System.ComponentModel.Description("流程耗时排名表单插件")]
    public class WorkFlowTopCostEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Defaults used when the open parameters are missing: daily span and process statistics.
        /// </summary>
        StatTimeType _statTimeType = StatTimeType.day;
        string _statType = StatTypeConst.Proc;
        int _selectCostCount = StatConst.SelectCostCount;
        int _divider = StatConst.Divider;
        string _title = ResManager.LoadKDString("流程耗时排名", "0021179000004087", SubSystemType.MOB);
        DynamicObjectCollection _colMaxCost;
        public override void OnInitialize(InitializeEventArgs e)
        {
            if (e.Paramter.GetCustomParameter("StatTimeType") != null)
            {
                // The parameter is converted to an integer and cast to the enum, so it must be
                // numeric.
                this._statTimeType = (StatTimeType)Convert.ToInt32(e.Paramter.GetCustomParameter("StatTimeType"));
            }
            if (e.Paramter.GetCustomParameter("StatType") != null)
            {
                this._statType = e.Paramter.GetCustomParameter("StatType").ToString();
            }
        }
        public override void AfterBindData(EventArgs e)
        {
            // Tab indices mirror TabItemSelectedChange: 0 is day, 1 is week and 2 is month; day
            // leaves the tab's own selection as it is.
            if (this._statTimeType == StatTimeType.week)
            {
                this.View.GetControl("FTab").SetCustomPropertyValue("selectedIndex", 1);
            }
            else if (this._statTimeType == StatTimeType.month)
            {
                this.View.GetControl("FTab").SetCustomPropertyValue("selectedIndex", 2);
            }
            // The process name field stays hidden until a bar is clicked in process mode.
            this.View.GetControl("FProcName").SetCustomPropertyValue("visible", false);
            DoBindData();
            this.View.UpdateView("FBarChartField");
        }
        public override void TabItemSelectedChange(TabItemSelectedChangeEventArgs e)
        {
            // An index other than 0, 1 or 2 keeps the previous time span, but the chart is still
            // rebuilt.
            switch (e.TabIndex)
            {
                case 0:
                    this._statTimeType = StatTimeType.day;
                    break;
                case 1:
                    this._statTimeType = StatTimeType.week;
                    break;
                case 2:
                    this._statTimeType = StatTimeType.month;
                    break;
            }
            DoBindData();
        }
        private void DoBindData()
        {
            BarChartData barData = new BarChartData();
            barData.grid = new Grid();
            // Left margin for the bar labels; process mode widens it to 18%.
            barData.grid.x = "15%";
            switch (this._statType)
            {
                case StatTypeConst.Proc:
                    this._title = ResManager.LoadKDString("TOP8 流程耗时（单位：小时）", "0021179000004093", SubSystemType.MOB);
                    _colMaxCost = WorkFlowStatServiceHelper.GetMaxCostProcs(Context, _statTimeType, _selectCostCount);
                    barData.grid.x = "18%";
                    break;
                case StatTypeConst.Assign:
                    this._title = ResManager.LoadKDString("TOP8 任务耗时（单位：小时）", "0021179000004094", SubSystemType.MOB);
                    _colMaxCost = WorkFlowStatServiceHelper.GetMaxCostUsers(Context, _statTimeType, StatClientType.PC, _selectCostCount);
                    break;
                case StatTypeConst.Mob:
                    this._title = ResManager.LoadKDString("TOP8 移动端任务耗时（单位：小时）", "0021179000004095", SubSystemType.MOB);
                    _colMaxCost = WorkFlowStatServiceHelper.GetMaxCostUsers(Context, _statTimeType, StatClientType.Mob, _selectCostCount);
                    break;
                case StatTypeConst.PC:
                    this._title = ResManager.LoadKDString("TOP8 PC端任务耗时（单位：小时）", "0021179000004092", SubSystemType.MOB);
                    _colMaxCost = WorkFlowStatServiceHelper.GetMaxCostUsers(Context, _statTimeType, StatClientType.Cloud, _selectCostCount);
                    break;
            }
            barData.title.text = _title;
            barData.title.subtext = "";
            barData.title.show = true;

            List<string> names = new List<string>();
            List<decimal> costs = new List<decimal>();
            // Each row holds the name in column 0 and the raw cost in column 1.
            foreach (DynamicObject item in _colMaxCost)
            {
                string data = item[0].ToString();
                // Names longer than five characters are cut to four plus an ellipsis, so "ABCDEF"
                // becomes "ABCD...", while a five-character name is kept whole.
                if (data.Length > 5)
                {
                    data = data.Substring(0, 4) + "...";
                }
                // Inserting at the front reverses the service's row order in both lists, which
                // keeps names and costs paired by index.
                names.Insert(0, data);
                // Decimal Math.Round uses banker's rounding to one place: 135 / 60 = 2.25 gives
                // 2.2, and 150 / 60 gives 2.5.
                costs.Insert(0, Math.Round((Convert.ToDecimal(item[1]) / _divider), 1));
            }

            BarChartSeries series = new BarChartSeries();
            series.itemStyle.normal.label.position = "inside";
            series.itemStyle.normal.color = new List<string>() { "#c23531", "#2f4554", "#61a0a8", "#d48265", "#91c7ae", "#749f83", "#ca8622", "#bda29a" };
            series.data = costs;
            barData.series.Add(series);

            barData.yAxis.data = names;

            // The whole chart model is handed to the field as one value.
            this.Model.SetValue("FBarChartField", barData);
        }

        /// <summary>
        /// 条点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void ChartFieldClick(ChartFieldClickEventArgs e)
        {
            if (e.Value != null && _statType == StatTypeConst.Proc)
            {
                this.View.GetControl("FProcName").SetCustomPropertyValue("visible", true);
                var value = e.Value as JSON.JSONObject;
                // With 8 rows, dataIndex 0 selects _colMaxCost[7] and dataIndex 7 selects
                // _colMaxCost[0].
                var index = Convert.ToInt32(value["dataIndex"]);
                // dataIndex follows the axis lists, which were built reversed, so it is counted
                // from the end of _colMaxCost.
                var procName = _colMaxCost[_colMaxCost.Count - 1 - index][0].ToString();
                // Shows the untruncated name, since the axis label may have been shortened.
                this.Model.SetValue("FProcName", procName);

            }
        }
    }
}
