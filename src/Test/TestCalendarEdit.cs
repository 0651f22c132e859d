/*
 * Calendar test plug-in. On bind it shows a fixed date in FCalendar, the calendar's button event
 * adds three fixed marker days, and a cell click opens the BOS_MOB_CalendarWeek form for the
 * clicked date. The date travels in the show parameter's CustomParams under the key calendarDate,
 * which TestCalendarWeek reads back in its OnInitialize.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.FunctionService.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.OptimisticConcurrency;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("日历测试插件")]
    public class TestCalendarEdit : AbstractMobilePlugin
    {
        public override void CalendarViewButtonClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewButtonClick(e);
            List<string> myMarkDays = new List<string>();
            myMarkDays.Add("2014-03-02");
            myMarkDays.Add("2014-03-12");
            myMarkDays.Add("2014-03-22");
            // The marker strings are passed in year-month-day text, and a new list is built and
            // added on every button event.
            View.GetControl<CalendarView>("FCalendar").AddMarkers(myMarkDays);
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            View.GetControl<CalendarView>("FCalendar").SetValue("2014-06-06");
        }

        public override void CalendarViewCellClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewCellClick(e);
            string calendarDate = e.CalendarDate;
            // A click that carries no date opens nothing.
            if (ObjectUtils.IsNullOrEmpty(calendarDate))
            {
                return; 
            }
            //传参
            MobileShowParameter myForm = new MobileShowParameter();
            myForm.FormId = "BOS_MOB_CalendarWeek";
            myForm.ParentPageId = View.PageId;
            // The key must stay calendarDate, matching the name TestCalendarWeek passes to
            // GetCustomParameter.
            myForm.CustomParams.Add("calendarDate", calendarDate);
            View.ShowForm(myForm);
        }
    }
}
