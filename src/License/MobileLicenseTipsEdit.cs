/*
 * Shows a license tips page and handles its two labels. When new data is created it reads a
 * strategy object that the opener passed under the custom parameter LicenseStrategy, keeps it in a
 * field and copies its tip text into FTips. A click on the confirm label closes the page. A click
 * on the detail label sends an openUrlWindow action that opens the strategy's URL, or a fixed
 * default. The strategy is only read in AfterCreateNewData, so LabelClick uses the defaults
 * whenever that read produced null.
 */
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.FormPlugIn.PrintControl;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.FormElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Web;

namespace Kingdee.BOS.Mobile.FormPlugIns.License
{
    /// <summary>
    /// 移动许可提示页面插件
    /// </summary>
    [Description("移动许可提示页面插件")]
    public class MobileLicenseTipsEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Strategy handed over by the opener; null when the parameter was missing or of another
        /// type.
        /// </summary>
        private MobileLicenseStrategy _licenseStrategy;

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // The as-cast yields null instead of throwing on a wrong type; FTips then keeps its
            // default value, and blank tip text is skipped as well.
            _licenseStrategy = this.View.OpenParameter.GetCustomParameter("LicenseStrategy") as MobileLicenseStrategy;
            if (_licenseStrategy != null && !_licenseStrategy.Tips.IsNullOrEmptyOrWhiteSpace())
            {
                this.View.Model.SetValue("FTips", _licenseStrategy.Tips);
            }
        }

        public override void LabelClick(LabelClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("FLblConfirm"))
            {
                this.View.Close();
            }
            else if (e.Key.EqualsIgnoreCase("FLblDetail"))
            {
                // Default target, used when there is no strategy or its URL is blank or
                // whitespace.
                string url = @"https://support.example/license/help";
                if (_licenseStrategy != null && !_licenseStrategy.Url.IsNullOrEmptyOrWhiteSpace())
                {
                    url = _licenseStrategy.Url;
                }
                JSONArray actionArgs = new JSONArray();
                JSONObject urlArgs = new JSONObject();
                urlArgs.Put("url", url);
                urlArgs.Put("title", ResManager.LoadKDString("系统提示", "00215424030033824", SubSystemType.MOB));
                urlArgs.Put("isReplace", false);
                // The action payload is a one-element array holding the URL, a localized title and
                // isReplace set to false.
                actionArgs.Add(urlArgs);
                // 兼容MOB_LicenseControlTips作为弹窗时的处理
                if (this.View.BusinessInfo.GetForm().Id == "MOB_LicenseControlTips" && !MobileServiceHelper.IsNewClient())
                {
                    // When this view is the MOB_LicenseControlTips form and the client is not the
                    // new client, the action is queued on the parent view and this view closes, so
                    // the URL opens from the parent; otherwise the action goes to this view, which
                    // stays open.
                    this.View.ParentFormView.AddAction("openUrlWindow", actionArgs);
                    this.View.Close();
                }
                else
                {
                    this.View.AddAction("openUrlWindow", actionArgs);
                }
            }
        }
    }
}
