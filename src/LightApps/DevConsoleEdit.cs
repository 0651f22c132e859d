/*
 * Drives a developer console. It lists light apps in the FCustApps metro view, opens built-in
 * tools from the FBOSApps view and an about page from the float bar, and lets the user pick a
 * mobile form in FMOBForm to open as a detail or list view. Loading and icon caching follow the
 * same path as the app console: FillData runs after each bind, fills _lightApps and the tiles, and
 * writes each icon to the temp folder once. Choosing a form enables or disables the two open
 * buttons according to its ModelTypeSubId, and the button handlers open the selected form by its
 * id.
 */
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Cache;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.FormPlugIn.PrintControl;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.MobMetaCrudeData;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using File = System.IO.File;

namespace Kingdee.BOS.Mobile.FormPlugIns.LightApps
{
    /// <summary>
    /// 移动开发主控台界面插件
    /// </summary>
    [Description("移动开发主控台界面插件")]
    public class DevConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Tiles for FCustApps, recreated on every FillData.
        /// </summary>
        private List<GridItem> _gridItems;
        /// <summary>
        /// Records from the last load; null until FillData runs, which turns clicks on FCustApps
        /// into no-ops.
        /// </summary>
        private DynamicObject[] _lightApps;

        public override void AfterBindData(EventArgs e)
        {
            FillData();
        }

        public override void MetroViewItemClick(MetroViewItemClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("FCustApps"))
            {
                if (_lightApps == null)
                {
                    return;
                }
                // Case-insensitive match of the tile key against the app number; the first match
                // wins.
                DynamicObject app = _lightApps.Where(t => t["Number"].ToString().EqualsIgnoreCase(e.ItemId)).FirstOrDefault();
                if (app != null && app["FMainForm_Id"] != null)
                {
                    DynamicFormShowParameter param = null;
                    // As in the app console, the form type is read from the clicked app itself;
                    // "2" opens a list, anything else a detail form.
                    if (app["FFormType"] != null && Convert.ToString(app["FFormType"]) == "2")
                    {
                        param = new MobileListShowParameter();
                    }
                    else
                    {
                        param = new MobileShowParameter();
                    }
                    param.FormId = app["FMainForm_Id"].ToString();
                    this.View.ShowForm(param);
                }
            }
            else if (e.Key.EqualsIgnoreCase("FBOSApps"))
            {
                // Items of FBOSApps are told apart by item id; ids other than FHelp and FAPM do
                // nothing.
                if (e.ItemId.EqualsIgnoreCase("FHelp"))
                {
                    string url = Kingdee.BOS.KDConfiguration.Current.KingdeeMobileBosUrl;
                    // Drops the last character, which the inline comment expects to be a trailing
                    // slash; e.g. a value ending in /mobile/ becomes one ending in /mobile.
                    url = url.Substring(0, url.Length - 1);//去掉结尾的"/"
                    JSONArray actionArgs = new JSONArray();
                    JSONObject urlArgs = new JSONObject();
                    urlArgs.Put("url", url);
                    // Title and urltitle are sent as fixed literal strings, not as localized text.
                    urlArgs.Put("title", "title");
                    urlArgs.Put("urltitle", "urltitle");
                    actionArgs.Add(urlArgs);
                    this.View.AddAction("openUrlWindow", actionArgs);
                }
                else if (e.ItemId.EqualsIgnoreCase("FAPM"))
                {
                    // Opens the monitor form as a 320 by 180 floating window with offset style b
                    // and a synchronous callback action.
                    MobileShowParameter mobileShowParameter = new MobileShowParameter();
                    mobileShowParameter.FormId = "Mob_APMMonitor";
                    mobileShowParameter.SyncCallBackAction = true;
                    mobileShowParameter.OpenStyle.ShowType = ShowType.Floating;
                    mobileShowParameter.Width = 320;
                    mobileShowParameter.Height = 180;
                    mobileShowParameter.OffsetStyle = "b";
                    this.View.ShowForm(mobileShowParameter);
                }
            }
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            if (e.BarItemKey.EqualsIgnoreCase("__FloatBar"))
            {
                // Opens the about form as a 280 by 480 floating window with offset style r; the
                // callback given to ShowForm ignores the result.
                MobileShowParameter mobileShowParameter = new MobileShowParameter();
                mobileShowParameter.FormId = "MOB_About";
                mobileShowParameter.SyncCallBackAction = true;
                mobileShowParameter.OpenStyle.ShowType = ShowType.Floating;
                mobileShowParameter.Width = 280;
                mobileShowParameter.Height = 480;
                mobileShowParameter.OffsetStyle = "r";
                this.View.ShowForm(mobileShowParameter, (result) => { });
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            if (e.Field.Key.EqualsIgnoreCase("FMOBForm"))
            {
                // Runs on every change of FMOBForm; clearing the field disables both open buttons
                // through their disabled custom property.
                DynamicObject form = this.Model.GetValue("FMOBForm") as DynamicObject;
                if (form == null)
                {
                    this.View.GetControl("FOpenList").SetCustomPropertyValue("disabled", true);
                    this.View.GetControl("FOpenDetail").SetCustomPropertyValue("disabled", true);
                    return;
                }
                // 设置是否允许查看详情和清单
                if (Convert.ToInt32(form["ModelTypeSubId"]) == 1400)
                {
                    // Subtype 1400 enables only the detail button, 1401 enables both, and any
                    // other value disables both. Example: a form with subtype 1401 enables
                    // FOpenList and FOpenDetail.
                    this.View.GetControl("FOpenList").SetCustomPropertyValue("disabled", true);
                    this.View.GetControl("FOpenDetail").SetCustomPropertyValue("disabled", false);
                }
                else if (Convert.ToInt32(form["ModelTypeSubId"]) == 1401)
                {
                    this.View.GetControl("FOpenList").SetCustomPropertyValue("disabled", false);
                    this.View.GetControl("FOpenDetail").SetCustomPropertyValue("disabled", false);
                }
                else
                {
                    this.View.GetControl("FOpenList").SetCustomPropertyValue("disabled", true);
                    this.View.GetControl("FOpenDetail").SetCustomPropertyValue("disabled", true);
                }
            }
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // Applies to every F7 lookup on this form, with no field check, and orders the
            // candidates by FModifyDate descending so the most recently modified come first.
            e.ListFilterParameter.OrderBy = "FModifyDate desc";
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("FOpenDetail"))
            {
                // The handlers do not look at the button state; they only guard against an empty
                // FMOBForm with a localized message.
                DynamicObject form = this.Model.GetValue("FMOBForm") as DynamicObject;
                if (form == null)
                {
                    this.View.ShowMessage(ResManager.LoadKDString("请选择移动业务对象", "00215424030033316", SubSystemType.MOB));
                    return;
                }
                MobileShowParameter param = new MobileShowParameter();
                // Property index 0 of the selected record is taken as the id of the form to open.
                param.FormId = form[0].ToString();
                this.View.ShowForm(param);
            }
            else if (e.Key.EqualsIgnoreCase("FOpenList"))
            {
                DynamicObject form = this.Model.GetValue("FMOBForm") as DynamicObject;
                if (form == null)
                {
                    this.View.ShowMessage(ResManager.LoadKDString("请选择移动业务对象", "00215424030033316", SubSystemType.MOB));
                    return;
                }
                // Same lookup as the detail button, but the form is opened as a list.
                MobileListShowParameter param = new MobileListShowParameter();
                param.FormId = form[0].ToString();
                this.View.ShowForm(param);
            }
        }

        private void FillData()
        {
            // Same load, filter and tile rules as the app console, but the tiles go to FCustApps.
            _gridItems = new List<GridItem>();
            //加载允许使用、已审核的轻应用列表
            OQLFilter statusFilter = new OQLFilter();
            List<SelectorItemInfo> selectorItem = new List<SelectorItemInfo>();
            selectorItem.Add(new SelectorItemInfo("FId"));
            selectorItem.Add(new SelectorItemInfo("FNumber"));
            selectorItem.Add(new SelectorItemInfo("FName"));
            selectorItem.Add(new SelectorItemInfo("FMainForm"));
            selectorItem.Add(new SelectorItemInfo("FFormType"));
            selectorItem.Add(new SelectorItemInfo("FAppIcon"));
            selectorItem.Add(new SelectorItemInfo("FIsSys"));//系统标识

            statusFilter.Add(new OQLFilterHeadEntityItem()
            {
                FilterString = " FDocumentStatus ='C' AND FForbidStatus = 'A' " //审核状态、禁用状态
            });

            _lightApps = BusinessDataServiceHelper.Load(this.Context, "MOB_CloudLightApp", selectorItem, statusFilter);
            foreach (DynamicObject app in _lightApps)
            {
                // Only an explicit false FIsSys yields a tile; null or true skips the app.
                if (app["FIsSys"] != null && !Convert.ToBoolean(app["FIsSys"]))
                {
                    GridItem item = new GridItem();//有app
                    item.FKey = app["Number"].ToString();//number
                    item.FCaption = (LocaleValue)app["Name"];
                    item.FIcon = DownloadAppIcon(app);
                    _gridItems.Add(item);
                }
            }

            MetroView metroView = this.View.GetControl<MetroView>("FCustApps");
            metroView.SetItems(_gridItems);
        }

        private string DownloadAppIcon(DynamicObject app)
        {
            if (app["FAppIcon"] == null)
            {
                return "";
            }
            // Icons are written under the application's physical path, which is read from the
            // current HTTP request.
            string location = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
            string icon = "appicon_" + app["Id"].ToString() + ".png";
            string savePath = Path.Combine(location, icon);
            try
            {
                // An existing file for the same Id is reused, so later icon changes for that Id
                // are not written.
                if (!File.Exists(savePath))
                {
                    byte[] buffer = (byte[])app["FAppIcon"];
                    // CreateNew fails if the file was created after the check; the catch logs the
                    // error and the tile gets an empty icon.
                    using (FileStream fileStream = new FileStream(savePath, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                    {
                        using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                        {
                            binaryWriter.Write(buffer);
                            binaryWriter.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("mob", ex.Message, ex);
                return "";
            }
            // Relative URL, two levels up from the page, to the file in the temp folder.
            return "../../" + KeyConst.TEMPFILEPATH + "/" + icon;
        }
    }
}
