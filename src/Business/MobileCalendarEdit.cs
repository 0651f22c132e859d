/*
 * Drives a month calendar: it marks days that have activities, opens the week view for a tapped
 * day, and opens a new-activity form from the toolbar. After data binding, the current month's
 * bounds are derived from the user's date. CRM_ACTIVITY records whose planned start falls inside
 * those bounds are then loaded, and each one adds a marker for its day. Calendar navigation
 * buttons rerun the same loading with the range their event carries. A tapped cell's date is
 * passed to the week form as the custom parameter "calendarDate".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Orm.Metadata.EntityElement;
namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("我的日程插件")]
    public class MobileCalendarEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// The click event carries the StartDate and EndDate of the range now on screen, and
        /// markers are loaded for that range.
        /// </summary>
        public override void CalendarViewButtonClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewButtonClick(e);
            GetCalendarDatas(e);
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            DateTime today = Kingdee.BOS.ServiceHelper.TimeServiceHelper.GetUserDateTime(this.Context);
            //以当前日期初始化本月的起始日期和终止日期的值
            CalendarViewClickEventArgs ex = new CalendarViewClickEventArgs("FCalendar", today.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo));
            // This must come before GetCalendarDatas, which reads ex.StartDate and ex.EndDate
            // after SetStartAndEndOfMonth has worked on ex.
            this.View.GetControl<CalendarView>("FCalendar").SetStartAndEndOfMonth(ex);
            GetCalendarDatas(ex);

        }

        //获取日历数据
        private void GetCalendarDatas(CalendarViewClickEventArgs e)
        {
            #region 
            List<string> markdatelist = new List<string>();
            var startDate = e.StartDate;
            var endDate = e.EndDate;
            //构造日历查询条件
            string filterString = "FPLANSTARTTIME >={TS'" + startDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'} and FPLANSTARTTIME <{TS'" + endDate.AddDays(1).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'}";
            // The window is half-open: the start day is included, and the bound is the day after
            // EndDate, exclusive. Activities at any time on the last day therefore still match;
            // for an end day D the test is FPLANSTARTTIME < D+1.
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem
            {
                EntityKey = "FBillHead",
                FilterString = filterString
            });
            // Each returned activity yields exactly one marker string.
            DynamicObject[] calendarInfos = BusinessDataServiceHelper.Load(base.Context, "CRM_ACTIVITY", null, filter);
            foreach (DynamicObject item in calendarInfos)
            {
                //日程标记
                var marker = Convert.ToDateTime(item["FPlanStartTime"]).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                // Several activities on the same day add the same date string more than once, and
                // the list is passed to AddMarkers as built.
                markdatelist.Add(marker);
            }
            //添加日历标记
            this.View.GetControl<CalendarView>("FCalendar").AddMarkers(markdatelist);
            #endregion

        }
        //日历单元格点击事件，打开周视图
        public override void CalendarViewCellClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewCellClick(e);
            string calendarDate = e.CalendarDate;
            // A click without a date opens nothing.
            if (ObjectUtils.IsNullOrEmpty(calendarDate))
            {
                return;
            }
            MobileShowParameter param = new MobileShowParameter();
            param.FormId = "BOS_MOB_CalendarWeek";
            param.ParentPageId = this.View.PageId;

            // The week form reads this exact key in its OnInitialize to pick the week to show.
            param.CustomParams.Add("calendarDate", calendarDate);

            this.View.ShowForm(param);
        }
        //新建活动工具栏点击
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            // The key match ignores case; any other button gets only the base handling.
            if (StringUtils.EqualsIgnoreCase("FBtnNewActivity", e.Key))
            {
                MobileShowParameter param = new MobileShowParameter();
                param.FormId = "BOS_MOB_ActivityEdit";
                param.ParentPageId = this.View.PageId;
                this.View.ShowForm(param);
            }
        }
    }
}
