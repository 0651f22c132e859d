using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("路程规划表单插件")]
    public class RouteEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// The shown day starts at today and moves one day per Prev/Next click.
        /// </summary>
        private DateTime _signInTime = DateTime.Today;

        #region 初始化
        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FNext"))
            {
                _signInTime = _signInTime.AddDays(1);
                AddPolyline();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FPrev"))
            {
                _signInTime = _signInTime.AddDays(-1);
                AddPolyline();
            }
        }
        /// <summary>
        /// 加载UI
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            AddPolyline();
        }

        /// <summary>
        /// 添加路线到地图控件
        /// </summary>
        private void AddPolyline()
        {
            // The range covers one whole day: from midnight of the chosen date up to, but not
            // including, midnight of the next. For 5 March it matches check-ins from 5 March 00:00
            // up to 6 March 00:00. The dates are written as yyyy-MM-dd whatever the current culture.
            var filter = $"FUserId={Context.UserId} and FSignIntime >= {{TS'{_signInTime.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo)}'}} and FSignIntime < {{TS'{_signInTime.AddDays(1).ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo)}'}}";//设置条件
            var oqlFilter = new OQLFilter();
            oqlFilter.Add(new OQLFilterHeadEntityItem
            {
                EntityKey = "FBillHead",
                FilterString = filter
            });
            var signInInfos = BusinessDataServiceHelper.Load(Context, "MOB_SignInInfo", null, oqlFilter);//根据过滤条件加载数据
            var markerList = new List<MarkerOptions>();
            // Null records are skipped; markers keep the load order, which sets the order the
            // polyline is drawn in.
            foreach (var item in signInInfos)
            {
                if (item != null)
                {
                    var mark = new MarkerOptions()
                    {
                        latitude = Convert.ToDouble(item["Latitude"]),
                        longitude = Convert.ToDouble(item["Longitude"]),
                        title = Convert.ToString(item["Address"])
                    };//创建markerOptions
                    markerList.Add(mark);
                }
            }
            // With no check-ins that day, the empty route replaces the line of the day shown before.
            if (markerList != null)
            {
                var mapControl = View.GetControl<MobileMap>("FMobileMap");//获取地图控件
                mapControl.AddPolyline(markerList.ToArray());//添加绘制线段
            }
        }
        #endregion
    }
}
