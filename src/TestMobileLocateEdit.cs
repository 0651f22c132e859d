/*
 * On any button click, asks the mobile client for its location. When the result arrives, it is
 * stored in two fields and shown in FText as latitude and longitude joined by a comma.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.The3rdParty.MiPush;
using Kingdee.BOS.The3rdParty.MiPush.Options;
using System.ComponentModel;
using Kingdee.BOS.Workflow.Models;
using Kingdee.BOS.Mobile.PlugIn.ViewModel;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Business.Bill.Args;
using Kingdee.BOS.Util;
using System.Dynamic;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试移动定位插件
    /// </summary>
    [Description("移动定位测试插件")]
    public class TestMobileLocateEdit : AbstractMobilePlugin
    {
        private double _latitude = 0;
        private double _longitude = 0;

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // The button key is not checked, so every button starts a location request.
            View.LocateMobileClient("lbs", true);
        }

        public override void AfterMobileClientLocated(MobileClientLocatedEventArgs e)
        {
            _latitude = e.Latitude;
            _longitude = e.Longitude;
            // For example, a result of 22.5 and 113.9 is shown as "22.5,113.9".
            Model.SetValue("FText", _latitude + "," + _longitude);
        }
    }
}
