/*
 * Builds a mobile main-console list from published function groups and their function details,
 * filters the details by the user's permissions, and opens the matching form when a row is
 * double-clicked. AfterBindData loads the groups, then the details, then rebuilds the rows, so
 * FillListData always sees both lists from the same load. FillListData fills _listItem, the rows
 * shown on screen, and _dctFormOpenParam, which maps each row id to its publish type and target
 * form id. EntityRowDoubleClick uses the clicked row index to look up _listItem and then
 * _dctFormOpenParam to choose how the form is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 主控台界面插件(ListView方式)
    /// </summary>
    [Description("主控台界面插件")]
    public class CoreConsoleEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// 列表展示的主控台头行实体数据-移动中心
        /// </summary>
        protected List<ListViewGroupItem> _listItem = new List<ListViewGroupItem>();
        /// <summary>
        /// 列表展示的主控台头行实体数据-操作类型和元数据id字段
        /// </summary>
        private Dictionary<string, PublishObject> _dctFormOpenParam = new Dictionary<string, PublishObject>();
        /// <summary>
        /// 获取的功能分组列表信息
        /// </summary>
        protected List<PublishFuncGroup> _funcGroups = new List<PublishFuncGroup>();
        /// <summary>
        /// 未经过权限过滤的功能信息列表
        /// </summary>
        protected List<PublishFuncDetail> _funcDetails = new List<PublishFuncDetail>();


        /// <summary>
        /// Form opened from the common-functions row when the user has no console form of their
        /// own; its value also picks the device kind in the permission query in
        /// GetAllowPublishFuncDetail.
        /// </summary>
        protected virtual string MetroFormId => "MOB_CoreMetroConsole";
        /// <summary>
        /// 用户指定的常用功能表单
        /// </summary>
        protected virtual string UserFormId { get; set; }

        #region 重载父类方法
        /// <summary>
        /// 绑定数据后处理
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            // Groups must load before details and rows are built, because FillListData returns
            // early when _funcGroups is empty.
            base.AfterBindData(e);
            GetFuncGroups();
            GetFuncDetails();
            FillListData();
        }

        #endregion

        #region 自定义重写方法

        /// <summary>
        /// 添加默认常用功能
        /// </summary>
        protected virtual void SetMobileDefaultItem()
        {
            // When the user has a console form set, its caption titles the common row and its id
            // is kept in UserFormId for the double-click handler.
            var strFormId = MobileServiceHelper.GetMobileUserCoreConsole(this.Context);
            //指定界面
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(strFormId))
            {
                UserFormId = strFormId;

                var formMeta = MetaDataServiceHelper.GetFormMetaData(this.Context, UserFormId);

                // The common row has no entry in _dctFormOpenParam; it is handled by its fixed id
                // in EntityRowDoubleClick.
                _listItem.Add(new ListViewGroupItem { id = "group_common", text = formMeta.GetLayoutInfo().GetFormAppearance().Caption.ToString() });
            }
            //未指定界面
            else
            {
                _listItem.Add(new ListViewGroupItem { id = "group_common", text = ResManager.LoadKDString("常用功能", "0021004030025489", SubSystemType.MOB) });

            }
        }

        /// <summary>
        /// 双击事件（功能项触发）
        /// </summary>
        /// <param name="e"></param>
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // e.Row indexes _listItem directly, so the row order on screen must match the order
            // FillListData added items.
            base.EntityRowDoubleClick(e);
            if (_listItem.Count > 0)
            {
                var listItem = _listItem[e.Row];
                #region 设置(个人设置界面)
                // SequenceEqual on two strings compares their characters in order, which works as
                // an ordinal equality check.
                if (listItem.id.SequenceEqual("group_more"))
                {
                    this.View.AddAction("ShowMCloudMoreSetting", "");
                    return;
                }
                #endregion

                #region 常用功能-设置(可选择指定界面)
                if (listItem.id.SequenceEqual("group_common"))
                {
                    var listParam = new MobileShowParameter();

                    // Falls back to MetroFormId when SetMobileDefaultItem found no user console
                    // form, or when an override never sets UserFormId.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(UserFormId))
                    {
                        listParam.FormId = UserFormId;
                    }
                    else
                    {
                        listParam.FormId = MetroFormId;
                    }
                    this.View.ShowForm(listParam);
                    return;
                }
                #endregion

                #region 组织切换
                if (listItem.id.SequenceEqual("change_org"))
                {
                    var changeOrgParam = new MobileShowParameter();
                    changeOrgParam.FormId = "MOB_ChangeCurrentOrg";
                    this.View.ShowForm(changeOrgParam);
                    return;
                }
                #endregion

                #region 其他跳转
                // Ids missing from the dictionary, such as the group header ids built with a
                // "group_" prefix, do nothing on double-click.
                if (_dctFormOpenParam.ContainsKey(listItem.id))
                {
                    var strShowType = _dctFormOpenParam[listItem.id].PublishType;
                    var strShowFormId = _dctFormOpenParam[listItem.id].ObjectID;

                        switch (strShowType)
                    {
                        // Group entries store "group" as their publish type, so double-clicking
                        // them opens nothing.
                        case "group":
                            break;
                        case "1"://BillForm
                            var priParam = new MobileShowParameter();
                            priParam.FormId = strShowFormId;
                            this.View.ShowForm(priParam);
                            break;
                        case "2": //ListForm
                            // List forms get this page as parent; single forms in case "1" do not.
                            var megListParam = new MobileListShowParameter();
                            megListParam.FormId = strShowFormId;
                            megListParam.ParentPageId = this.View.PageId;
                            this.View.ShowForm(megListParam);
                            break;
                        default:
                            // Any other publish type goes to HandleMenuItemClick; its return value
                            // is ignored, so unknown types open nothing.
                            this.HandleMenuItemClick(strShowType, strShowFormId);
                            break;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Handles publish types that start with "wv": the rest of the string picks the form kind,
        /// e.g. "wv1" opens a list form and "wv2" or any other suffix opens a dynamic form. Returns
        /// false, showing nothing, for other types.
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
        #endregion

        #region 自定义方法
        /// <summary>
        /// 填充数据
        /// </summary>
        private void FillListData()
        {
            // With no groups the method returns before clearing anything, so the rows and the list
            // control keep their previous contents.
            if (_funcGroups == null || _funcGroups.Count <= 0)
            {
                return;
            }
            // Both collections are rebuilt from scratch; SetMobileDefaultItem must run after this
            // reset because it appends to the new _listItem.
            _dctFormOpenParam = new Dictionary<string, PublishObject>();
            _listItem = new List<ListViewGroupItem>();

            //添加常用功能
            SetMobileDefaultItem();

            // Example: one group G with details a and b gives rows 0 common, 1 group_G, 2 a, 3 b,
            // 4 settings; groups with no permitted details add no rows.
            foreach (var group in _funcGroups)
            {
                //满足条件的功能明细(按权限过滤)
                var filterDetails = _funcDetails.Where(p => p.FuncGroupID == group.Id).ToList();
                var intitemCount = 0;
                if (filterDetails != null && filterDetails.Count > 0)
                {
                    intitemCount = filterDetails.Count;
                }
                if (intitemCount > 0)
                {
                    _listItem.Add(new ListViewGroupItem { id = $"group_{group.Id}", text = $"{group.Name}", icon = "" });

                    var openParam = new PublishObject();
                    openParam.ObjectID = "group";
                    openParam.PublishType = "group";
                    // Dictionary.Add throws on a repeated key, so a group id equal to a detail id,
                    // or two details with the same id, stop the fill.
                    _dctFormOpenParam.Add(group.Id, openParam);

                    foreach (var item in filterDetails)
                    {
                        // Details are indented by four spaces so they read as children of the
                        // group row above them.
                        _listItem.Add(new ListViewGroupItem { id = item.Id, text = $"    {item.Name}", icon = "" });

                        openParam = new PublishObject();
                        openParam.ObjectID = item.ObjectTypeId;
                        openParam.PublishType = item.Type;
                        _dctFormOpenParam.Add(item.Id, openParam);

                    }
                }
            }
            // The settings row is always last, after every group.
            _listItem.Add(new ListViewGroupItem { id = "group_more", text = ResManager.LoadKDString("设置", "0021004030025490", SubSystemType.MOB) });

            var listView = this.View.GetControl<ListView>("FListViewMain");
            listView.SetItems(_listItem);
        }

        /// <summary>
        /// 获取功能分组
        /// </summary>
        protected virtual void GetFuncGroups()
        {
            // Only groups not flagged for pad are loaded, ordered by Seq; int.Parse throws if any
            // Seq is not a whole number.
            var dcs = BusinessDataServiceHelper.Load(Context, "MOB_PublishFuncGroup", null, OQLFilter.CreateHeadEntityFilter("FIsPad <> '1'"));
            var groups = dcs.Select(p => new PublishFuncGroup
            {
                Id = p["Id"].ToString(),
                Number = p["Number"].ToString(),
                Name = p["Name"] as LocaleValue,
                IsDefault = Convert.ToBoolean(p["IsDefault"]),
                Seq = int.Parse(p["Seq"].ToString())
            }).OrderBy(t => t.Seq).ToList();
            this._funcGroups = groups;
        }

        /// <summary>
        /// 获取功能明细
        /// </summary>
        /// <param name="strFuncGroupId"></param>
        protected virtual void GetFuncDetails(string strFuncGroupId = "")
        {
            // Single quotes in the group id are doubled so the value stays one quoted literal;
            // AfterBindData passes no id, so every enabled detail is loaded.
            var strFilter = string.IsNullOrWhiteSpace(strFuncGroupId) ? "FStatus = '1'" : $"FFuncGroupID='{strFuncGroupId.Replace("'", "''")}' AND FStatus = '1'";
            var dcs = BusinessDataServiceHelper.Load(Context, "MOB_PublishFuncDetail", null, OQLFilter.CreateHeadEntityFilter(strFilter));
            var details = new List<PublishFuncDetail>();
            PublishFuncDetail detail;
            foreach (var dc in dcs)
            {
                detail = new PublishFuncDetail
                {
                    Id = dc["Id"].ToString(),
                    Number = dc["FNumber"].ToString(),
                    Name = dc["FName"] as LocaleValue,
                    ObjectTypeId = dc["FObjectId_Id"].ToString(),
                    ObjectTypeName = dc["FObjectId"] == null ? "" : ((DynamicObject)dc["FObjectId"])["Name"].ToString(),
                    PermissionItemId = dc["FPermissionItemId_Id"] as string,
                    Type = dc["FType"].ToString(),
                    Status = Convert.ToBoolean(dc["FStatus"]),
                    IsSysPreSet = Convert.ToBoolean(dc["FIsSysPreSet"]),
                    Seq = int.Parse(dc["FSeq"].ToString()),
                    CustomParams = dc["FCustomParams"].ToString(),
                    FuncGroupID = dc["FFuncGroupID_Id"].ToString(),
                    appIcon = dc["FAppIcon"].ToString(),
                };
                details.Add(detail);
            }
            // The permission filter runs before sorting by name, and the sorted order is the order
            // details appear under their group.
            _funcDetails = GetAllowPublishFuncDetail(details).OrderBy(t => t.Name).ToList();
        }
        #endregion
        #region 获取权限
        /// <summary>
        /// 获取用户有权限的需要发布的所有功能
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public virtual List<PublishFuncDetail> GetAllowPublishFuncDetail(List<PublishFuncDetail> details)
        {
            // The second argument is true only when MetroFormId is the pad metro form, which is
            // the case in CorePadConsoleEdit.
            var roleActions = MobileServiceHelper.GetAllowObjectPermissionActions(this.Context, this.MetroFormId == "MOB_CorePadMetroConsole");

            HashSet<string> permissionKeys = new HashSet<string>();
            foreach (var item in roleActions)
            {
                // Each key joins the object id and the trimmed permission item with no separator,
                // e.g. object "X" and item "v" give "Xv".
                permissionKeys.Add($"{item.Id}{item.InvName.Trim()}");
            }

            // The "**" key is added only when the user has at least one permission, and matches a
            // detail whose object id and permission item join to "**".
            if (permissionKeys.Count > 0)
                permissionKeys.Add($"**");//超级管理权限

            // Details with no permission item are always kept; the others need a matching key
            // built the same way.
            return details
                .Where(w => string.IsNullOrWhiteSpace(w.PermissionItemId)
                || permissionKeys.Contains($"{w.ObjectTypeId}{w.PermissionItemId}"))
                .ToList();
        }
        #endregion
    }
}
