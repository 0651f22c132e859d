/*
 * Shows one week of the calendar, with day markers and a list of activities. OnInitialize stores
 * the date handed in by the opening form and loads the CRM_ACTIVITY metadata. That metadata's
 * FStatus combo items later turn status values into captions. After new data is created, the week
 * range is set from that date or from today, the week's activities are loaded to place markers,
 * and the list is filled; navigation buttons repeat this for the new range. Tapping a day reloads
 * only that day's activities into the list and leaves the markers alone, and double-clicking a row
 * opens the activity by its key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.Metadata.EntityElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.Metadata;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{

    [Description("日历周视图测试插件")]
    public class MobileCalendarWeekEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// The same activity form id is used for the metadata load and for every data load.
        /// </summary>
        private const string formId = "CRM_ACTIVITY";
        /// <summary>
        /// Null when the opener passed no date; AfterCreateNewData then fills it with today.
        /// </summary>
        private string calendarDate;
        /// <summary>
        /// Holds the last loaded records, written by GetCalendarDatas or CalendarViewCellClick and
        /// read by UpdateViewEntity.
        /// </summary>
        private DynamicObject[] calendarInfos;
        /// <summary>
        /// Metadata of the activity form, not of this form; it is read only to resolve the FStatus
        /// enum items.
        /// </summary>
        private BusinessInfo _businessInfo;
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // A direct cast, so a missing parameter leaves null, which AfterCreateNewData handles.
            calendarDate = (string)this.View.OpenParameter.GetCustomParameter("calendarDate");
            FormMetadata formMetadata = MetaDataServiceHelper.Load(this.Context, formId, true) as FormMetadata;
            _businessInfo = formMetadata.BusinessInfo;
        }
        public override void CalendarViewButtonClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewButtonClick(e);
            calendarInfos = null;
            GetCalendarDatas(e);
            // After a navigation click the list shows the whole new week's records, the same ones
            // used for the markers.
            UpdateViewEntity();
        }
        //获取日历数据
        private void GetCalendarDatas(CalendarViewClickEventArgs e)
        {
            List<string> markdatelist = new List<string>();
            var startDate = e.StartDate;
            var endDate = e.EndDate;
            //构造日历查询条件
            string filterString = "FPLANSTARTTIME >={TS'" + startDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'} and FPLANSTARTTIME <{TS'" + endDate.AddDays(1).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'}";
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem
            {
                EntityKey = "FBillHead",
                FilterString = filterString
            });
            // Kept in the field so the list and the markers come from the same records.
            calendarInfos = BusinessDataServiceHelper.Load(base.Context, formId, null, filter);
            foreach (DynamicObject item in calendarInfos)
            {
                //日程标记
                var marker = Convert.ToDateTime(item["FPlanStartTime"]).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
                markdatelist.Add(marker);
            }
            //添加日历标记
            this.View.GetControl<CalendarView>("FCalendar").AddMarkers(markdatelist);
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            DateTime today = Kingdee.BOS.ServiceHelper.TimeServiceHelper.GetUserDateTime(this.Context);

            // Only a passed-in date moves the calendar control; with no date, today's string is
            // used just to compute the range.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(calendarDate))
            {
                this.View.GetControl<CalendarView>("FCalendar").SetValue(calendarDate);
            }
            else
            {
                calendarDate = today.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            }
            CalendarViewClickEventArgs ex = new CalendarViewClickEventArgs("FCalendar", calendarDate);
            //以当前日期初始化本周的起始日期和终止日期的值
            this.View.GetControl<CalendarView>("FCalendar").SetStartAndEndOfWeek(ex);

            //获取并更新日历标记
            calendarInfos = null;
            // Loads the whole week, so the list first shows the week's activities rather than a
            // single day's.
            GetCalendarDatas(ex);
            //清空数据
            UpdateViewEntity();
        }
        //加载数据到明细组件中
        private void UpdateViewEntity()
        {
            // Clears old rows first so loads never pile up; it also runs when calendarInfos is
            // null, which leaves the list empty.
            this.View.Model.DeleteEntryData("FMobileListViewEntity");

            if (calendarInfos != null)
            {
                //枚举值
                ComboField comboitem = (ComboField)_businessInfo.GetField("FStatus");
                // Each enum item has a Value and a Caption, and the loop below maps each
                // activity's FStatus value to its caption.
                DynamicObjectCollection enumItems = (DynamicObjectCollection)comboitem.EnumObject["Items"];
                //实体属性
                DynamicObjectCollection entryEntity = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                // Used only to get the primary key property name of the list rows.
                DynamicObjectType entryType = this.View.Model.BusinessInfo.GetEntity("FMobileListViewEntity").DynamicObjectType;

                List<MobileFormatCondition> formats = new List<MobileFormatCondition>();

                // Stays empty when nothing was loaded, but then the loop does not run and the name
                // is never used.
                string pkName = string.Empty;
                if (calendarInfos.Count() > 0)
                {
                    pkName = calendarInfos.FirstOrDefault().DynamicObjectType.PrimaryKey.Name;
                }
                this.Model.BeginIniti();
                for (int i = 0; i < calendarInfos.Count(); i++)
                {
                    // Rows are appended to the entry just cleared, so entryEntity[i] is the row
                    // for calendarInfos[i].
                    this.View.Model.CreateNewEntryRow("FMobileListViewEntity");
                    // The activity key is copied into the row key so EntityRowDoubleClick can open
                    // the activity from the row.
                    entryEntity[i][entryType.PrimaryKey.Name] = Convert.ToInt64(calendarInfos[i][pkName]);
                    entryEntity[i]["FName"] = Convert.ToString(calendarInfos[i]["FName"]);

                    // Every activity must have FEssentiality set to an object; its FDataValue is
                    // what the list shows.
                    entryEntity[i]["FEssentiality"] = Convert.ToString(((DynamicObject)calendarInfos[i]["FEssentiality"])["FDataValue"]);
                    // Compares string forms with ordinal Equals; First throws if no enum item has
                    // a matching Value.
                    DynamicObject statusItem = enumItems.First(s => Convert.ToString(s["Value"]).Equals(Convert.ToString(calendarInfos[i]["FStatus"])));
                    entryEntity[i]["FStatus"] = Convert.ToString(statusItem["Caption"]);
                    //条件格式
                    if (i % 2 == 0)
                    {
                        // Row is 1-based: index 0 goes to row 1 with this colour, index 1 to row 2
                        // with the other colour, and the colours keep alternating.
                        formats.Add(new MobileFormatCondition() { Key = "FStatus", ForeColor = "255,81,186,255", Row = (i + 1) });
                    }
                    else
                    {
                        formats.Add(new MobileFormatCondition() { Key = "FStatus", ForeColor = "255,32,167,0", Row = (i + 1) });
                    }

                }
                // The collected formats are applied once, after all rows have been written.
                this.Model.EndIniti();
                //条件格式
                this.View.GetControl<MobileListViewControl>("FMobileListViewEntity").setFormat(formats);
            }
            IEntryState es = View.GetEntryState("FMobileListViewEntity");
            // Returns to the first page so a shorter new list is not shown at an old page index.
            es.CurrentPageIndex = 0;
            // Refreshes only the list entry, so it now shows the rows written above.
            this.View.UpdateView("FMobileListViewEntity");
            //自动选中
            this.View.GetControl<MobileListViewControl>("FMobileListViewEntity").setSelection(200);
        }
        //日历周视图点击事件
        public override void CalendarViewCellClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewCellClick(e);
            DateTime selectedDate = Convert.ToDateTime(e.CalendarDate);
            DateTime endDate = selectedDate.AddDays(1);
            // A one-day half-open window: from the tapped day inclusive to the next day exclusive.
            string filterString = "FPLANSTARTTIME >={TS'" + selectedDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'} and FPLANSTARTTIME <{TS'" + endDate.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'}";
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem
            {
                EntityKey = "FBillHead",
                FilterString = filterString
            });
            // Replaces the week's records with the tapped day's; markers are not reloaded, so they
            // still show the whole week.
            calendarInfos = BusinessDataServiceHelper.Load(base.Context, formId, null, filter);
            //清空数据
            UpdateViewEntity();
        }
        //新建活动工具栏点击
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            // Matches the month view: the key match ignores case and opens the same new-activity
            // form.
            if (StringUtils.EqualsIgnoreCase("FBtnNewActivity", e.Key))
            {
                MobileShowParameter param = new MobileShowParameter();
                param.FormId = "BOS_MOB_ActivityEdit";
                param.ParentPageId = this.View.PageId;
                this.View.ShowForm(param);
            }
        }
        //打开活动详情
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            base.EntityRowDoubleClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FMobileListViewEntity"))
            {
                // e.Row is 1-based, like the Row values in the formats, so 1 is subtracted to get
                // the entry index.
                DynamicObject item = this.View.Model.GetEntityDataObject(this.View.BillBusinessInfo.GetEntity("FMobileListViewEntity"), e.Row - 1);
                if (item != null)
                {
                    MobileShowParameter param = new MobileShowParameter();
                    // The row key holds the activity key copied in UpdateViewEntity, so the opened
                    // form receives the activity's own key.
                    param.PKey = item[item.DynamicObjectType.PrimaryKey.Name].ToString();
                    param.FormId = "BOS_MOB_AcitivityManager";
                    param.ParentPageId = this.View.PageId;
                    this.View.ShowForm(param);
                }
            }
        }
    }
}
