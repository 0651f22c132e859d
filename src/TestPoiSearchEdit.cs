/*
 * Any button click opens the Test_MOB_Map form in PoiSearch mode, passing the stored latitude and
 * longitude as string custom parameters.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("地图搜索周边测试插件")]
    public class TestPoiSearchEdit : AbstractMobilePlugin
    {
        //地图提供的经纬度
        private double _latitude;
        private double _longitude;
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            MobileShowParameter param = new MobileShowParameter();
            param.FormId = "Test_MOB_Map";
            param.CustomParams.Add("MapAction","PoiSearch");
            // double.ToString uses the current culture, so the decimal separator in these
            // parameters follows it.
            param.CustomParams.Add("latitude", this._latitude.ToString());
            param.CustomParams.Add("longitude", this._longitude.ToString());
            this.View.ShowForm(param);
        }
    }
}
