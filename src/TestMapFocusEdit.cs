/*
 * On any button click, opens the "Test_MOB_Map" form with MapAction "MoveCamera" and this plugin's
 * latitude and longitude as string parameters. Nothing in the class assigns the two coordinate
 * fields, so both are always sent as "0".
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
    /// 测试地图聚焦插件
    /// </summary>
    [Description("地图聚焦测试插件")]
    public class TestMapFocusEdit : AbstractMobilePlugin
    {
        private double _latitude = 0;
        private double _longitude = 0;

        /// <summary>
        /// The button key is not checked, so every button on the form triggers this.
        /// </summary>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            var parameter = new MobileShowParameter() { FormId = "Test_MOB_Map" };
            parameter.CustomParams.Add("MapAction", "MoveCamera");
            parameter.CustomParams.Add("latitude", _latitude.ToString());
            parameter.CustomParams.Add("longitude", _longitude.ToString());
            View.ShowForm(parameter);
        }
    }
}
