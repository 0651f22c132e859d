/*
 * Week-view calendar test form. OnInitialize stores the calendarDate parameter passed by the
 * opener, and AfterBindData shows that date in FCalendar when present and marks a fixed list of
 * days; the calendar button adds the same markers again. When new data is created it rebuilds the
 * FMobileListViewEntity entry as eight rows with the same name, importance and status texts.
 * calendarDate is the only state shared between handlers, so it has to be set in OnInitialize
 * before AfterBindData reads it.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("日历周视图测试插件")]
    public class TestCalendarWeek : AbstractMobilePlugin
    {
        /// <summary>
        /// Holds the opener's date text between initialization and binding; it stays null if never
        /// assigned.
        /// </summary>
        string calendarDate;
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The direct cast needs the stored value to be a string or null; any other type throws
            // InvalidCastException.
            calendarDate = (string)View.OpenParameter.GetCustomParameter("calendarDate");
        }

        public override void CalendarViewButtonClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewButtonClick(e);
            // A fresh list of 24 marker days, four in each of six consecutive months, is built on
            // every press; it holds the same days as the list in AfterBindData.
            List<string> myMarkDays = new List<string>();
            myMarkDays.Add("2014-03-02");
            myMarkDays.Add("2014-03-12");
            myMarkDays.Add("2014-03-22");
            myMarkDays.Add("2014-03-30");
            myMarkDays.Add("2014-04-02");
            myMarkDays.Add("2014-04-12");
            myMarkDays.Add("2014-04-22");
            myMarkDays.Add("2014-04-30");
            myMarkDays.Add("2014-05-02");
            myMarkDays.Add("2014-05-12");
            myMarkDays.Add("2014-05-22");
            myMarkDays.Add("2014-05-30");
            myMarkDays.Add("2014-06-02");
            myMarkDays.Add("2014-06-12");
            myMarkDays.Add("2014-06-22");
            myMarkDays.Add("2014-06-30");
            myMarkDays.Add("2014-07-02");
            myMarkDays.Add("2014-07-12");
            myMarkDays.Add("2014-07-22");
            myMarkDays.Add("2014-07-30");
            myMarkDays.Add("2014-08-02");
            myMarkDays.Add("2014-08-12");
            myMarkDays.Add("2014-08-22");
            myMarkDays.Add("2014-08-30");
            View.GetControl<CalendarView>("FCalendar").AddMarkers(myMarkDays);
        }
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Only a non-blank date moves the calendar; otherwise FCalendar keeps the date it
            // already shows.
            if (!calendarDate.IsNullOrEmptyOrWhiteSpace())
            {
                View.GetControl<CalendarView>("FCalendar").SetValue(calendarDate);
            }
            //设置初始化日期列表
             List<string> myMarkDays = new List<string>();
            myMarkDays.Add("2014-03-02");
            myMarkDays.Add("2014-03-12");
            myMarkDays.Add("2014-03-22");
            myMarkDays.Add("2014-03-30");
            myMarkDays.Add("2014-04-02");
            myMarkDays.Add("2014-04-12");
            myMarkDays.Add("2014-04-22");
            myMarkDays.Add("2014-04-30");
            myMarkDays.Add("2014-05-02");
            myMarkDays.Add("2014-05-12");
            myMarkDays.Add("2014-05-22");
            myMarkDays.Add("2014-05-30");
            myMarkDays.Add("2014-06-02");
            myMarkDays.Add("2014-06-12");
            myMarkDays.Add("2014-06-22");
            myMarkDays.Add("2014-06-30");
            myMarkDays.Add("2014-07-02");
            myMarkDays.Add("2014-07-12");
            myMarkDays.Add("2014-07-22");
            myMarkDays.Add("2014-07-30");
            myMarkDays.Add("2014-08-02");
            myMarkDays.Add("2014-08-12");
            myMarkDays.Add("2014-08-22");
            myMarkDays.Add("2014-08-30");
            View.GetControl<CalendarView>("FCalendar").AddMarkers(myMarkDays);
        }
        public override void CalendarViewCellClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewCellClick(e);
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // Existing entry rows are cleared first, so each new bill starts with exactly eight
            // rows.
            View.Model.DeleteEntryData("FMobileListViewEntity");
            // The collection is read once, before rows are added, under the key
            // MobileListViewEntity without the F prefix. Indexing it with i relies on each
            // CreateNewEntryRow appending to this same collection, so row i is the one just
            // created.
            var entityRows = Model.DataObject["MobileListViewEntity"] as Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection;
            Model.BeginIniti();
            // All eight rows get identical texts, each loaded from resources by its id.
            for(int i = 0; i < 8; i++)
            {
                View.Model.CreateNewEntryRow("FMobileListViewEntity");
                entityRows[i]["FName"] = @ResManager.LoadKDString("电话联系远航制造张工","0021179030027491",SubSystemType.MOB);
                entityRows[i]["FEssentiality"] = @ResManager.LoadKDString("很重要","0021179030027492", SubSystemType.MOB);
                entityRows[i]["FStatus"] = @ResManager.LoadKDString("未开始","0021179030027493", SubSystemType.MOB);

            }
            // The entry is refreshed in the view only after EndIniti, once all eight rows are
            // filled.
            Model.EndIniti();
            View.UpdateView("FMobileListViewEntity");
        }
    }
}
