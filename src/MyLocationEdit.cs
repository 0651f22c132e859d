/*
 * Lets a mobile user sign in at a nearby place. After binding, it asks the client for its
 * position, searches points of interest around it and lists their titles in FMobileList. On a row
 * double-click it saves the chosen place as the user's sign-in and closes. The search results are
 * kept in poiItems between the search callback and the double-click. PlugInHelper builds the
 * sign-in record and reads the group number from system parameters.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Business;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Text;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 我的位置表单插件
    /// </summary>
    [Description("我的位置表单插件")]
    public class MyLocationEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Last POI search result; it is null until AfterPoiSearch runs, and a double-click before
        /// then does nothing.
        /// </summary>
        JSONArray poiItems;
        public override void AfterBindData(EventArgs e)
        {
            View.LocateMobileClient("lbs", true);
        }

        public override void AfterMobileClientLocated(MobileClientLocatedEventArgs e)
        {
            LatLng latLng = new LatLng();
            latLng.latitude = e.Latitude;
            latLng.longitude = e.Longitude;
            //搜索地点
            string searchType = "";
            // The keyword comes from FSearchType when it has a value, otherwise from a localized
            // default keyword.
            if (this.Model.GetValue("FSearchType") != null)
            {
                searchType = this.Model.GetValue("FSearchType").ToString();
            }
            else
            {
                searchType = ResManager.LoadKDString("餐厅", "0021179030027325", SubSystemType.MOB);
            }
            
            View.PoiSearch(latLng, searchType);
        }

        public override void AfterPoiSearch(JSONArray e)
        {
            poiItems = e;
            //绑定完成后动态改变
            this.Model.BeginIniti();
            foreach (JSONObject item in poiItems)
            {
                var title = item.GetString("title");

                // The count taken before CreateNewEntryRow is the index of the row it appends, so
                // titles land on the new rows after any existing ones.
                var count = this.Model.GetEntryRowCount("FMobileList");
                this.Model.CreateNewEntryRow("FMobileList");
                this.Model.SetValue("FTitle", title, count);
            }
            this.Model.EndIniti();
            // Rows were filled inside BeginIniti/EndIniti, so the grid is refreshed once at the
            // end.
            View.UpdateView("FMobileList");
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            var row = 0;
            if (e.Row > 1)
            {
                row = e.Row - 1;
            }
            //获取所选地点的坐标并保存签到信息
            if (poiItems != null)
            {
                var poiItem = (JSONObject)poiItems[row];
                var latitude = Convert.ToDouble(poiItem.GetValue("latitude"));
                var longitude = Convert.ToDouble(poiItem.GetValue("longitude"));
                var location = poiItem.GetString("title");
                // Records the chosen place's coordinates and title as the current user's sign-in.
                // The form then closes, with result "OK" to the caller only when the save succeeded.
                var result = PlugInHelper.SaveSignInInfo(this.Context, latitude, longitude, location);
                if (result.IsSuccess)
                {
                    View.ReturnToParentWindow(new Core.DynamicForm.FormResult("OK"));
                }
                View.Close();
            }
        }
    }

    /// <summary>
    /// Static helpers for the mobile forms. SaveSignInInfo stamps the sign-in with the system time
    /// from TimeServiceHelper rather than a time sent by the client.
    /// </summary>
    class PlugInHelper
    {
        /// <summary>
        /// 我的位置：将当前用户、坐标、系统时间和位置保存为签到信息。
        /// </summary>
        /// <param name="context"></param>
        internal static IOperationResult SaveSignInInfo(Context context, double latitude, double longitude, string address)
        {
            //进行保存
            var info = new SignInInfo
            {
                Latitude = latitude,
                Longitude = longitude,
                Address = address,
                UserId = context.UserId,
                SignInTime = TimeServiceHelper.GetSystemDateTime(context)
            };
            //保存签到信息
            return Mobile.ServiceHelper.MobileServiceHelper.SaveSignInInfo(context, info);
        }

        /// <summary>
        /// 获取系统参数中移动办公集团号
        /// </summary>
        /// <param name="context"></param>
        internal static string GetEnterPriceId(Context context)
        {
            // Reads the BOS_XunTongConfig system parameter. FEID is returned only when the
            // parameter loads and FEID is not blank; otherwise the result is an empty string.
            DynamicObject sysParameter = SystemParameterServiceHelper.Load(context, 0, 0, "BOS_XunTongConfig", 0, true);
            if (sysParameter != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(sysParameter["FEID"]))
            {
                return sysParameter["FEID"].ToString();
            }
            return "";
        }

    }
}
