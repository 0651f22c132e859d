/*
 * Map test plug-in: any button click opens the Test_MOB_Map form and, through CustomParams, asks
 * it to add a polyline at the latitude and longitude held in this plug-in's two fields.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Mobile.PlugIn;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("地图画线测试插件")]
    public class TestAddPolyLineEdit : AbstractMobilePlugin
    {
        #region 方法重写

        private double _latitude;
        
        private double _longitude;
        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            //传参
            MobileShowParameter myForm = new MobileShowParameter();
            myForm.FormId = "Test_MOB_Map";
            myForm.CustomParams.Add("MapAction", "AddPolyline");
            // The coordinates go as text from double.ToString, which uses the current culture's
            // decimal separator.
            myForm.CustomParams.Add("latitude", _latitude.ToString());
            myForm.CustomParams.Add("longitude", _longitude.ToString());
            View.ShowForm(myForm);
        }

        #endregion
    }
}
