/*
 * Dispatches button clicks by key to mobile client features: a workflow route view, device
 * location, three map actions, code scanning, photo selection and a list form. Location and scan
 * results come back through AfterMobileClientLocated and AfterCodeScan, which write them into
 * fields of the form. The located coordinates are also kept in two fields, which the map buttons
 * pass as string parameters to the "Test_MOB_Map" form. The file also declares a class of string
 * constants and a small class with two string properties.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using System;
using System.Linq;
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
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试表单插件
    /// </summary>
    [Description("测试表单插件")]
    public class TestCoreConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Only AfterMobileClientLocated changes these, so a map button clicked before any location
        /// result sends "0" for both coordinates.
        /// </summary>
        private double _latitude = 0;
        private double _longitude = 0;

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            base.BeforeF7Select(e);
        }

        public override void OnSetBaseDataUseOrg(SetBaseDataUseOrgEventArgs e)
        {
            base.OnSetBaseDataUseOrg(e);
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // Keys are upper-cased before matching, so every case label must be written in upper
            // case; keys with no case fall to default and do nothing.
            switch (e.Key.ToUpper())
            {
                case "FSHOWWORKFLOWPATH":
                    {
                        // The query has no filter or ordering and only the first returned row is
                        // used; if the table is empty, no route is shown.
                        var procInstRows = DBServiceHelper.ExecuteDynamicObject(Context, "select FPROCINSTID from t_wf_pibimap");
                        if (procInstRows.Count > 0)
                        {
                            string procinstId = procInstRows[0]["FPROCINSTID"].ToString();
                            // The dialog title is loaded as a localized string by its resource id.
                            var title = ResManager.LoadKDString("审批路线测试", "0021004030025488", SubSystemType.MOBILE);
                            View.ShowWorkflowRouterPath(procinstId, title);
                        }
                        break;
                    }
                case "FLOCATE":
                    // The position is delivered later through AfterMobileClientLocated, which
                    // stores it for the map buttons.
                    View.LocateMobileClient("lbs", true);
                    break;
                case "FCAMERA":
                    {
                        // The keys MapAction, latitude and longitude match the ones
                        // TestMapViewEdit reads in OnInitialize; this button asks for
                        // "MoveCamera".
                        var parameter = new MobileShowParameter() { FormId = "Test_MOB_Map" };
                        parameter.CustomParams.Add("MapAction", "MoveCamera");
                        parameter.CustomParams.Add("latitude", _latitude.ToString());
                        parameter.CustomParams.Add("longitude", _longitude.ToString());
                        View.ShowForm(parameter);
                        break;
                    }
                case "FADDPOLYLINE":
                    {
                        // Same parameters as the camera button; only the MapAction value differs.
                        var parameter = new MobileShowParameter() { FormId = "Test_MOB_Map" };
                        parameter.CustomParams.Add("MapAction", "AddPolyline");
                        parameter.CustomParams.Add("latitude", _latitude.ToString());
                        parameter.CustomParams.Add("longitude", _longitude.ToString());
                        View.ShowForm(parameter);
                        break;
                    }
                case "FPOISEARCH":
                    {
                        // Same parameters again, asking the map form for "PoiSearch".
                        var parameter = new MobileShowParameter() { FormId = "Test_MOB_Map" };
                        parameter.CustomParams.Add("MapAction", "PoiSearch");
                        parameter.CustomParams.Add("latitude", _latitude.ToString());
                        parameter.CustomParams.Add("longitude", _longitude.ToString());
                        View.ShowForm(parameter);
                        break;
                    }
                case "FCODESCAN":
                    // The scanned text arrives through AfterCodeScan.
                    View.CodeScan();
                    break;
                case "FPHOTO":
                    // The chosen picture is bound to the FImgPhoto field; the mode string "both"
                    // is passed as it stands.
                    View.ShowSelectPicWindow("FImgPhoto", "both");
                    break;
                case "FF8LIST":
                    {
                        // The form opened is "MOB_F8List"; the "FormId" custom parameter carries a
                        // second form id, "BD_Currency", to that list.
                        var parameter = new MobileListShowParameter() { FormId = "MOB_F8List" };
                        parameter.CustomParams.Add("FormId", "BD_Currency");
                        View.ShowForm(parameter);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps the coordinates for later map buttons and shows them in FText joined by a comma;
        /// for example, 22.5 and 113.9 are shown as "22.5,113.9".
        /// </summary>
        public override void AfterMobileClientLocated(MobileClientLocatedEventArgs e)
        {
            _latitude = e.Latitude;
            _longitude = e.Longitude;
            Model.SetValue("FText", _latitude + "," + _longitude);
        }

        /// <summary>
        /// The scanned text is written unchanged into FCode.
        /// </summary>
        public override void AfterCodeScan(string e)
        {
            Model.SetValue("FCode", e);
        }
    }

    /// <summary>
    /// Holds string identifiers as compile-time constants, so each use is replaced by its literal
    /// value when compiled.
    /// </summary>
    public class PlugInConst
    {
        /// <summary>
        /// 新建单据按钮ID
        /// </summary>
        public const string AddFunction_ItemId = "+AddFunction";
        /// <summary>
        /// 浏览返回结果
        /// </summary>
        public const string Navigation_Ok = "navok";
        /// <summary>
        /// 打卡签到地点
        /// </summary>
        public const string MOB_SignInInfo = "MOB_SignInInfo";

    }

    /// <summary>
    /// Has no access modifier, so it is internal to its assembly; it holds two string properties.
    /// </summary>
    class PublishObject
    {
        /// <summary>
        /// 对象内码
        /// </summary>
        public string ObjectID { get; set; }
        /// <summary>
        /// 发布类型
        /// </summary>
        public string PublishType { get; set; }
    }
}
