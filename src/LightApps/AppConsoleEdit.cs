/*
 * Lists light apps as tiles in the FMyApps metro view and opens an app's main form when its tile
 * is clicked. FillData runs after each data bind. It loads the app records matching the status
 * filter into _lightApps, builds one GridItem for each app whose FIsSys flag is present and false,
 * and caches each icon as a PNG file in the site's temp folder. A click matches the tile key
 * against the Number of the loaded records, so it depends on FillData having run; before that
 * _lightApps is null and the click is ignored.
 */
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.FormPlugIn.PrintControl;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using File = System.IO.File;

namespace Kingdee.BOS.Mobile.FormPlugIns.LightApps
{
    /// <summary>
    /// 轻应用列表界面插件
    /// </summary>
    [Description("轻应用列表界面插件")]
    public class AppConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Tiles built by the last FillData; the list is recreated, not appended to, on every bind.
        /// </summary>
        private List<GridItem> _gridItems;
        /// <summary>
        /// All loaded records, including system apps that get no tile.
        /// </summary>
        private DynamicObject[] _lightApps;
        public override void AfterBindData(EventArgs e)
        {
            FillData();
        }

        public override void MetroViewItemClick(MetroViewItemClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("FMyApps"))
            {
                if (_lightApps == null)
                {
                    return;
                }
                // First record whose number matches the tile key, ignoring case; when none
                // matches, or the app has no main form, nothing opens.
                DynamicObject app = _lightApps.Where(t => t["Number"].ToString().EqualsIgnoreCase(e.ItemId)).FirstOrDefault();
                if (app != null && app["FMainForm_Id"] != null)
                {
                    DynamicFormShowParameter param = null;
                    // The form type is read from the clicked app; "2" opens a list, anything else,
                    // null included, opens a detail form.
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
        }

        /// <summary>
        /// 填充数据
        /// </summary>
        private void FillData()
        {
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
                // Only an explicit false yields a tile; true or null skips the app. Example: three
                // apps with FIsSys false, true and null give one tile.
                if (app["FIsSys"] != null && !Convert.ToBoolean(app["FIsSys"]))
                {
                    GridItem item = new GridItem();//有app
                    // The tile key is the app number, which MetroViewItemClick later compares with
                    // e.ItemId.
                    item.FKey = app["Number"].ToString();//number
                    item.FCaption = (LocaleValue)app["Name"];
                    item.FIcon = DownloadAppIcon(app);
                    _gridItems.Add(item);
                }
            }

            MetroView metroView = this.View.GetControl<MetroView>("FMyApps");
            metroView.SetItems(_gridItems);
        }

        private string DownloadAppIcon(DynamicObject app)
        {
            // Apps without icon bytes get an empty icon string, and so does any failure while
            // writing.
            if (app["FAppIcon"] == null)
            {
                return "";
            }
            string location = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
            // The file name depends only on the app Id, e.g. Id 100 gives appicon_100.png, so an
            // existing file for that Id is reused and new icon bytes are not written over it.
            string icon = "appicon_" + app["Id"].ToString() + ".png";
            string savePath = Path.Combine(location, icon);
            try
            {
                if (!File.Exists(savePath))
                {
                    byte[] buffer = (byte[])app["FAppIcon"];
                    // CreateNew throws if the file appeared after the Exists check; the catch logs
                    // the error and the tile shows no icon.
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
            // Relative URL, two levels up from the page, to the file saved under the same temp
            // folder name used for the physical path.
            return "../../" + KeyConst.TEMPFILEPATH + "/" + icon;
        }
    }
}
