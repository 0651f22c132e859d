/*
 * Shows the current user's check-ins for today, newest first, with a count and the day and month
 * as text, and records new check-ins from the phone's location. AfterCreateNewData loads today's
 * records into the FSignInList rows and sets the counters. Pressing FSignIn asks the client for
 * its location, and AfterMobileClientLocated saves the check-in and puts it at the top of the
 * list. _signInTime and _signInNumber are shared by these steps: the first fixes the day being
 * shown, and the second counts the rows on screen. Two toolbar keys open the location and route
 * forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Business.PlugIn.Args;
using Kingdee.BOS.Workflow.Models;
using Kingdee.BOS.Mobile.App;
using Kingdee.BOS.Mobile.Business.Message;
using Kingdee.BOS.Business.PlugIn.Monitor;
using Kingdee.BOS.Orm.Operational.SqlBuilder;
using Kingdee.BOS.Orm.Operational.Paging;
using Kingdee.BOS.Orm;
using System.Data;
using System.Globalization;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [System.ComponentModel.Description("移动签到表单插件")]
    public class SignInEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Number of check-in rows on screen. It is reset and then counted up while loading, and
        /// raised by one on each saved check-in; after a check-in it supplies the count text.
        /// </summary>
        int _signInNumber;
        /// <summary>
        /// Set to midnight of today's date when the plugin is created, so the filter covers today
        /// from midnight up to midnight of the next day.
        /// </summary>
        DateTime _signInTime = DateTime.Today;
        List<DynamicObject> signInInfos = new List<DynamicObject>();
        /// <summary>
        /// 初始化
        /// </summary>
        public override void AfterCreateNewData(EventArgs e)
        {
            #region 签到记录
            // Both bounds use the invariant culture so the date text in the timestamp literals
            // does not change with the user's culture; the upper bound is exclusive, so check-ins
            // at midnight of the next day are left out.
            string filter = "FUserId=" + Context.UserId + " and FSignInTime >= {TS'" + _signInTime.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo)
                       + "'} and FSignInTime < {TS'" + _signInTime.AddDays(1).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo) + "'}";

            OQLFilter oqlFilter = new OQLFilter();
            oqlFilter.Add(new OQLFilterHeadEntityItem { EntityKey = "FBillHead", FilterString = filter });
            // Sorted newest first to match AfterMobileClientLocated, which inserts new check-ins
            // at row 0.
            signInInfos = BusinessDataServiceHelper.Load(this.Context, "MOB_SignInInfo", null, oqlFilter).OrderByDescending(t => Convert.ToDateTime(t["SignInTime"])).ToList();
            this.Model.BeginIniti();
            // Reset before the loop so the count equals the number of records loaded.
            this._signInNumber = 0;
            foreach (var item in this.signInInfos)
            {
                // The row count is read before the row is created, so it is the index of the
                // appended row; with 2 rows already present, the new row is index 2.
                int rowIndex = this.Model.GetEntryRowCount("FSignInList");
                this.Model.CreateNewEntryRow("FSignInList");
                var date = Convert.ToDateTime(item["SignInTime"]);
                // Only the time is shown because every record falls on the same day; the format
                // follows the current culture.
                var time = date.ToShortTimeString();
                this.Model.SetValue("FSignInTime", time, rowIndex);
                var address = Convert.ToString(item["Address"]);
                this.Model.SetValue("FAddress", address, rowIndex);
                this._signInNumber++;
            }
            #endregion
            {
                // Uses the number of loaded records, which equals _signInNumber at this point.
                string records = ResManager.LoadKDString("签到记录条数：", "0021179030027450", SubSystemType.MOB) + this.signInInfos.Count +
                    ResManager.LoadKDString("条", "0021179030027451", SubSystemType.MOB);
                this.View.Model.SetValue("FText_Number", records);
            }

            {
                // Pads single-digit days to two digits: day 7 becomes "07" and day 15 stays "15".
                // The month is not padded.
                string day = _signInTime.Day >= 10 ? _signInTime.Day.ToString() : string.Format("0{0}", _signInTime.Day.ToString());
                {
                    string month = _signInTime.Month.ToString() + ResManager.LoadKDString("月", "0021179030027482", SubSystemType.MOB);
                    this.View.Model.SetValue("FText_Month", month);
                    this.View.Model.SetValue("FText_Day", day);
                }
            }
            // Ends the batch opened by BeginIniti; the UpdateView calls after it refresh each
            // control that was written.
            this.Model.EndIniti();
            this.View.UpdateView("FText_Day");
            this.View.UpdateView("FText_Month");
            this.View.UpdateView("FText_Number");
            this.View.UpdateView("FSignInList");
        }

        /// <summary>
        /// 按钮事件
        /// </summary>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.MenuKey, "tbMyLocation"))
            {
                MobileShowParameter mobPara = new MobileShowParameter();
                mobPara.FormId = "MOB_MyLocation";
                mobPara.SyncCallBackAction = false;
                // The callback refreshes this view only when the location form returns data; a
                // null ReturnData leaves the view unchanged.
                this.View.ShowForm(mobPara, res =>
                {
                    if (res.ReturnData == null)
                    {
                        return;
                    }
                    View.Refresh();
                });
            }
            else if (StringUtils.EqualsIgnoreCase(e.MenuKey, "tbRoute"))
            {
                MobileShowParameter mobPara = new MobileShowParameter();
                mobPara.FormId = "MOB_Route";
                this.View.ShowForm(mobPara);
            }
        }

        /// <summary>
        /// 按钮点击后事件
        /// </summary>
        public override void AfterButtonClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.AfterButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FSignIn"))
            {
                // Requests the client's location; the coordinates and description it returns are
                // handled in AfterMobileClientLocated.
                this.View.LocateMobileClient("lbs", true);
            }
        }
        public override void AfterMobileClientLocated(MobileClientLocatedEventArgs e)
        {
            // The check-in is saved before the list is updated, so the row shown matches a stored
            // record; a failed save adds no row.
            var result = PlugInHelper.SaveSignInInfo(Context, e.Latitude, e.Longitude, e.Desc);
            if (!result.IsSuccess)
            {
                return;
            }
            this.Model.BeginIniti();
            // Inserting at index 0 keeps the list newest first, matching the sort order used when
            // loading.
            this.Model.InsertEntryRow("FSignInList", 0);
            // The displayed time is the device-side current time and is not read back from the
            // saved record.
            var time = DateTime.Now.ToShortTimeString();
            this.Model.SetValue("FSignInTime", time, 0);
            this.Model.SetValue("FAddress", e.Desc, 0);
            // Counts loaded rows plus check-ins from this session: 3 loaded rows and one new
            // check-in give 4.
            this._signInNumber++;
            {
                string records = ResManager.LoadKDString("当天记录条：", "0021179030027450", SubSystemType.MOB) + this._signInNumber +
                    ResManager.LoadKDString("条", "0021179030027451", SubSystemType.MOB);
                this.View.Model.SetValue("FText_Number", records);
            }
            this.Model.EndIniti();
            this.View.UpdateView("FSignInList");
            this.View.UpdateView("FText_Number");
        }
    }
}
