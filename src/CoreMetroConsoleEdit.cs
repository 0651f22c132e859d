/*
 * Shows the user's chosen common functions as tiles and opens the target form when one is clicked.
 * FillData builds _listItem and _dctFormOpenParam together from the service data, mapping each
 * function id to its show type, so any id in the dictionary also has a tile. Clicking the add tile
 * opens an add-function form and refreshes the view when it returns data. Deleting a tile removes
 * it from the service and from both collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// Metro主控台界面插件
    /// </summary>
    [Description("Metro主控台界面插件")]
    public class CoreMetroConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Cached by GetDynamicObjectType after the first load of the common-function metadata.
        /// </summary>
        private DynamicObjectType _dynamicObjectType;

        /// <summary>
        /// 列表展示的主控台头行实体数据-移动中心
        /// </summary>
        private List<MetroViewItem> _listItem = new List<MetroViewItem>();

        /// <summary>
        /// 列表展示的主控台头行实体数据-操作类型和元数据id字段
        /// </summary>
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();

        /// <summary>
        /// + 常用功能 form（未设置前）
        /// </summary>
        protected virtual string AddFunctionFormId => "MOB_AddFunction";

        /// <summary>
        /// 绑定数据以后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            //显示用户选择好的常用功能
            FillData();
        }

        /// <summary>
        /// 单击事件(常用功能触发)
        /// </summary>
        /// <param name="e"></param>
        public override void MetroViewItemClick(MetroViewItemClickEventArgs e)
        {
            var optionString = e.ItemId;

            // The add tile is matched by id ignoring case and has no entry in _dctFormOpenParam.
            if (optionString.EqualsIgnoreCase("+AddFunction"))
            {
                #region 添加常用功能
                var listParam = new MobileShowParameter();
                listParam.FormId = AddFunctionFormId;
                listParam.SyncCallBackAction = false;
                this.View.ShowForm(listParam, res =>
                {
                    // A dialog closed without return data leaves the tiles as they were; otherwise
                    // the refresh rebinds and FillData runs again.
                    if (res.ReturnData == null)
                        return;
                    this.View.Refresh();
                });
                #endregion
            }
            else if (_dctFormOpenParam.ContainsKey(optionString))
            {
                #region 主控台操作类型
                // First cannot fail here while the dictionary and tile list hold the same ids, as
                // FillData and MetroViewItemDelete keep them.
                var objectInfo = _listItem.First(t => t.id.SequenceEqual(optionString));
                switch (_dctFormOpenParam[optionString])
                {
                    case "1":
                        {
                            var priParam = new MobileShowParameter();
                            priParam.FormId = objectInfo.formid;
                            this.View.ShowForm(priParam);
                            break;
                        }

                    case "2":
                        {
                            var megListParam = new MobileListShowParameter();
                            megListParam.FormId = objectInfo.formid;
                            megListParam.ParentPageId = this.View.PageId;
                            this.View.ShowForm(megListParam);
                            break;
                        }
                    default:
                        {
                            // The return value is ignored, so a show type that is not "1", "2" or
                            // "wv"-prefixed opens nothing.
                            HandleMenuItemClick(_dctFormOpenParam[optionString], objectInfo.formid);
                            break;
                        }
                }
                #endregion
            }
        }

        /// <summary>
        /// Same rule as the console list: "wv1" opens a list form, any other "wv" suffix a dynamic
        /// form, and non-"wv" types return false.
        /// </summary>
        protected virtual bool HandleMenuItemClick(string publishType, string formId)
        {
            if (publishType.StartsWith("wv"))
            {
                var publishChartType = publishType.Substring(2);
                switch (publishChartType)
                {
                    case "1":
                        this.View.ShowForm(new ListShowParameter { FormId = formId });
                        break;
                    default:
                        this.View.ShowForm(new DynamicFormShowParameter { FormId = formId });
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除常用功能
        /// </summary>
        /// <param name="e"></param>
        public override void MetroViewItemDelete(MetroViewItemClickEventArgs e)
        {
            var optionString = e.ItemId;
            // The service is updated first, then the local maps; First throws if the id has no
            // tile.
            MobileServiceHelper.DeleteUserCommonFunction(Context, optionString);

            _dctFormOpenParam.Remove(optionString);

            var itemInfo = _listItem.First(t => t.id.SequenceEqual(optionString));

            _listItem.Remove(itemInfo);
        }

        /// <summary>
        /// 初始首页显示
        /// </summary>
        private void FillData()
        {
            // Only functions the user added or that are preset by the system become tiles.
            var listTemp = this.GetUserCommonFunction().Where(t => t.IsAdd || t.IsSysPreSet).ToList();
            _dctFormOpenParam = new Dictionary<string, string>();
            _listItem = new List<MetroViewItem>();
            foreach (var item in listTemp)
            {
                var metroViewItem = new MetroViewItem
                {
                    id = item.FunctionId,
                    text = item.FunctionName,
                    icon = item.AppIcon,
                    formid = item.FormId,
                    issys = item.IsSysPreSet
                };
                _listItem.Add(metroViewItem);
                // A repeated FunctionId makes Dictionary.Add throw and stops the fill.
                _dctFormOpenParam.Add(metroViewItem.id, item.ShowType);
            }
            var metroView = this.View.GetControl<MetroView>("FMetroView");
            metroView.SetItems(_listItem);
        }

        /// <summary>
        /// 获取用户常用功能
        /// </summary>
        /// <returns></returns>
        protected virtual List<UserCommonFunction> GetUserCommonFunction()
        {
            return MobileServiceHelper.GetUserCommonFunction(this.Context);
        }

        /// <summary>
        /// 获取动态对象类型
        /// </summary>
        /// <returns></returns>
        private DynamicObjectType GetDynamicObjectType()
        {
            // Loads the metadata once per plugin instance and reuses the type on later calls.
            if (_dynamicObjectType == null)
            {
                var relateObjMetadata = MetaDataServiceHelper.Load(Context, "MOB_UserCommonFunction", true) as FormMetadata;
                _dynamicObjectType = relateObjMetadata.BusinessInfo.GetDynamicObjectType();
            }
            return _dynamicObjectType;
        }
    }
}
