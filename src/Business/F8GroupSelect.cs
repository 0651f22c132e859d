/*
 * Runs the group-selection form that the breadcrumb list opens. It shows the groups of one
 * dimension as rows of "FGROUPENTITY", lets the user drill down or search, and returns the edited
 * breadcrumb. OnInitialize copies the dimensions, the current dimension, the breadcrumb and the
 * parent id from the open parameters into its own F8GroupService. GetEntityData rebuilds every row
 * on each call. For dimension type 0 it loads permitted group-tree nodes under the current parent;
 * otherwise it loads base-data nodes. Both are narrowed by the search keywords, and rows that have
 * children are recorded. Row and breadcrumb clicks edit the breadcrumb and reload the rows. The
 * "navok" button hands the breadcrumb back to the parent window and closes.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("F8分组维度面包屑 - 分组列表")]
    public class F8GroupSelect : AbstractMobilePlugin
    {

        #region 常量

        /// <summary>
        /// 控件标识
        /// </summary>
        private const string C_GROUPENTRY = "FGROUPENTITY";

        /// <summary>
        /// This instance is separate from the parent plugin's service. Its state arrives only
        /// through the open parameters read in OnInitialize.
        /// </summary>
        private F8GroupService f8Service = new F8GroupService();

        private JSONArray GroupLink => f8Service.GroupLink;
        private JSONArray FormGroups => f8Service.FormGroups;
        //获取表单对象
        private Form BillForm => this.View.ParentFormView.BillBusinessInfo.GetForm();

        /// <summary>
        /// Zero-based model indexes of the rows whose node has children. It is rebuilt on each
        /// GetEntityData call and used to tell a drill-down click from a leaf click.
        /// </summary>
        private List<int> _parentNodeIndex = new List<int>();

        /// <summary>
        /// The node id shown as selected when rows are built, taken from the "SelectedRowIds"
        /// parameter.
        /// </summary>
        private string _selectedId;

        /// <summary>
        /// The group whose children are currently listed. GetEntityData keeps it when called
        /// without an argument, so searches stay at the same level.
        /// </summary>
        private string _parentId;

        /// <summary>
        /// Search text from the "FSearch" field. An empty value means no filtering.
        /// </summary>
        private string _keywords;

        #endregion

        #region 插件事件

        /// <summary>
        /// 插件初始化
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            if (e.Paramter.GetCustomParameter("FormGroups") != null)
            {
                // InitCurrFormGroup runs as soon as the dimensions arrive. A "CurrFormGroup"
                // parameter, read next, then overwrites whatever it chose.
                f8Service.FormGroups = e.Paramter.GetCustomParameter("FormGroups") as JSONArray;
                f8Service.InitCurrFormGroup();
            }
            if (e.Paramter.GetCustomParameter("CurrFormGroup") != null)
            {
                f8Service.CurrFormGroup = e.Paramter.GetCustomParameter("CurrFormGroup") as JSONObject;
            }
            if (e.Paramter.GetCustomParameter("Grouplink") != null)
            {
                // The passed entries go into a new array instead of reusing the passed one, so
                // adding or removing entries here does not change the parent's array until it is
                // returned.
                f8Service.GroupLink = new JSONArray();
                JSONArray parentPrefix =
                    e.Paramter.GetCustomParameter("Grouplink") as JSONArray;
                f8Service.GroupLink.AddRange(parentPrefix);
            }

            if (e.Paramter.GetCustomParameter("parentId") != null)
            {
                // The id is taken with "as string", so a non-string value gives null. The
                // breadcrumb is then cut at this id through RemoveGroupLinkAfterId.
                _parentId = e.Paramter.GetCustomParameter("parentId") as string;
                f8Service.RemoveGroupLinkAfterId(_parentId);
            }

            if (e.Paramter.GetCustomParameter("SelectedRowIds") != null)
            {
                _selectedId = e.Paramter.GetCustomParameter("SelectedRowIds") as string;
            }
        }

        /// <summary>
        /// 界面数据绑定完成
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            //初始化维度
            if (FormGroups != null && FormGroups.Count > 0)
            {
                // Rows are loaded only when dimensions were passed in. With none, the entry stays
                // empty.
                GetEntityData();
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("formGroups", FormGroups);
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
            }
        }

        /// <summary>
        /// 分录行单击
        /// </summary>
        /// <param name="e"></param>
        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            // Row numbers here are one-based: row r is model index r-1 in UpdateGroupLink, and row
            // 0 is ignored.
            if (e.Row > 0)
            {
                UpdateGroupLink(e.Row);
            }
        }

        /// <summary>
        /// 分录行双击
        /// </summary>
        /// <param name="e"></param>
        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // For example, a double-click on row 3 checks model index 2. If that row has children,
            // it is added to the breadcrumb and the list reloads with its FKey as the new parent.
            // A leaf row goes through the plain-click path instead.
            bool isChildEntry = _parentNodeIndex.Contains(e.Row - 1);
            UpdateGroupLink(e.Row, isChildEntry);
            if (isChildEntry)
            {
                string parentId = Model.GetValue("FKey", e.Row - 1).ToString();
                GetEntityData(parentId);
            }
        }

        /// <summary>
        /// 分录面包屑导航点击
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            if (e.MenuId.ToUpper() == C_GROUPENTRY)
            {
                string[] data = e.BarItemKey.Split('|');
                // Uses the same key format as the list plugin, but also requires a current
                // dimension, because GetSelectedId and GetEntityData read it.
                if (data.Length == 3 && data[0].Equals("Mob$GroupCatalogCrumbNav") && f8Service.CurrFormGroup!=null)
                {
                    if (data[2] == "true")
                    {
                        f8Service.RemoveGroupLinkAfterId(data[1]);
                    }
                    else
                    {
                        f8Service.ResetCurrFormGroup(data[1]);
                    }
                    // Both branches send the breadcrumb to the control and reload the rows with
                    // the clicked id as the parent.
                    this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
                    GetEntityData(data[1]);
                }
            }
        }

        /// <summary>
        /// 值变更时，根据输入内容过滤列表
        /// </summary>
        /// <param name="e"></param>
        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FSearch"))
            {
                // Each change reloads at the current parent level. Clearing the box shows every
                // node again.
                _keywords = Convert.ToString(e.NewValue);
                //获取列表
                GetEntityData();
            }
        }

        /// <summary>
        /// 按钮点击
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {

            //按新选择的分组显示
            if (StringUtils.EqualsIgnoreCase(e.Key, "navok"))
            {
                // The parent's callback casts this data to JSONArray and reads entry 0 as the
                // dimension. Closing through "Close" returns no data, so the parent keeps its
                // breadcrumb.
                FormResult result = new FormResult(f8Service.GroupLink);
                this.View.ReturnToParentWindow(result);
                this.View.Close();
            }
            //关闭
            if (StringUtils.EqualsIgnoreCase(e.Key, "Close"))
            {
                this.View.Close();
            }
        }
        #endregion

        #region 自定义函数

        /// <summary>
        /// 获取选中ID
        /// </summary>
        /// <param name="selectId"></param>
        /// <returns></returns>
        private long GetSelectedId(string selectId)
        {
            // Returns 0 for a blank id, or for the current dimension's own id, which is the
            // breadcrumb root. Otherwise it returns the parsed value: for example, "105" gives
            // 105. A non-numeric id also gives 0, because TryParse sets its output to 0 on
            // failure.
            long selectGroupId = 0;
            //如果非最顶级分组
            if (!string.IsNullOrWhiteSpace(selectId) && !selectId.Equals(f8Service.CurrFormGroup["id"]))
            {
                long.TryParse(selectId, out selectGroupId);
            }

            return selectGroupId;
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <param name="parentId"></param>
        private void GetEntityData(string parentId = null)
        {
            // The index list is cleared first so that it matches the rows rebuilt below. On an
            // early return, the old rows stay but the list is empty, so none of them count as
            // parents.
            _parentNodeIndex.Clear();
            if (parentId!=null)
            {
                _parentId = parentId;
            }
            long selectGroupId = GetSelectedId(_parentId);
            var currGroup = f8Service.CurrFormGroup;
            if (currGroup == null)
            {
                return;
            }
            //隐藏查看下一级箭头
            this.View.GetControl("FFlowRightArrow").SetCustomPropertyValue("visible", false);
            List<TreeNode> nodes = null ;
            List<int> setRowIndex = new List<int>();
            List<MobileFormatCondition> conditions = new List<MobileFormatCondition>();
            //找到分组
            var formGroup = BillForm.FormGroups.FirstOrDefault(g => g.GroupFieldKey.Equals(currGroup["id"]));
            if (formGroup == null)
            {
                return;
            }
            //按分组并以树形结构显示
            if (currGroup["fType"].Equals(0))
            {
                var groupField = formGroup.GroupField as GroupField;
                //查该字段所关联的单据业务对象
                BusinessInfo businInfo = GetFormBusinessInfo(groupField);
                nodes = GetTreeNodes(businInfo, groupField, selectGroupId);
            }
            else
            {
                var baseDataField = formGroup.GroupField as BaseDataField;
                nodes = GetBaseFieldTreeNodes(baseDataField);
            }

            //清除原来的数据
            Model.DeleteEntryData(C_GROUPENTRY);

            foreach (var node in nodes)
            {
                bool isChildEntry = node.cls == "parentnode";
                //插入分录数据
                int entryIndex = Model.GetEntryRowCount(C_GROUPENTRY);                
                //创建新行数据
                Model.CreateNewEntryRow(C_GROUPENTRY);
                Model.SetValue("FKey", node.id, entryIndex);
                Model.SetValue("FNumber", node.Number, entryIndex);
                Model.SetValue("FName", node.Name, entryIndex);
                if (isChildEntry)
                {
                    //显示查看下一级箭头
                    conditions.Add(new MobileFormatCondition()
                    {

                        Key = "FFlowRightArrow",
                        Visible = true,
                        Row = entryIndex+1
                    });
                    _parentNodeIndex.Add(entryIndex);
                }
                //需要显示为已选择的
                if (node.id == _selectedId)
                {
                    setRowIndex.Add(entryIndex);
                }
            }

            //设置样式单元格
            if (conditions.Count > 0)
            {
                this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).setFormat(conditions);
            }

            //设置已选择行
            if (setRowIndex.Count > 0)
            {
                this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).SetSelectRows(setRowIndex.ToArray());
            }

            //更新视图
            this.View.UpdateView(C_GROUPENTRY);
        }
        /// <summary>
        /// 获取分组数据树行
        /// </summary>
        /// <param name="businInfo"></param>
        /// <param name="groupField"></param>
        /// <param name="parentGroupId"></param>
        /// <returns></returns>
        private List<TreeNode> GetTreeNodes(BusinessInfo businInfo, GroupField groupField, long parentGroupId)
        {
            // The tree is read through a permission-aware call, so only groups the user may see
            // come back. The keyword match uses case-sensitive Contains on Name or Number, and
            // blank keywords keep every node.
            GroupTreeParameter paramGet = new GroupTreeParameter(businInfo, groupField, parentGroupId)
            {
                IsLookUp = false,
                IsFilterGroupID = groupField.IsFilterGroupId
            };
            List<TreeNode> allNodes = new List<TreeNode>();
            List<TreeNode> nodesByPermission = ListDataServiceHelper.GetGroupNodesByPermission(Context, paramGet);
            foreach(var node in nodesByPermission)
            {
                if (string.IsNullOrWhiteSpace(_keywords)
                    || node.Name.Contains(_keywords) ||node.Number.Contains(_keywords))
                {
                    allNodes.Add(node);
                }
            }
            return allNodes;
        }

        /// <summary>
        /// 基础资料显示行
        /// </summary>
        /// <param name="baseDataField"></param>
        /// <returns></returns>
        private List<TreeNode> GetBaseFieldTreeNodes(BaseDataField baseDataField)
        {
            // A null field gives an empty list. Otherwise the keyword search is delegated to the
            // base-data node search of the field's lookup form.
            List<TreeNode> nodes = new List<TreeNode>();
            if (baseDataField == null)
            {
                return nodes;
            }
            var baseInfo = FormMetaDataCache.GetCachedFormMetaData(Context, baseDataField.LookUpObject.FormId);
            List<TreeNode> treeNodes = ListDataServiceHelper.SearchBaseDataNodes(Context, baseInfo.BusinessInfo, baseDataField, _keywords);
            if (treeNodes.Count > 0)
            {
                nodes.AddRange(treeNodes);
            }
            return nodes;
        }

        /// <summary>
        /// 获取分组字段所在单据的业务对象，如果不存在返回当前单据
        /// </summary>
        /// <param name="groupField"></param>
        /// <returns></returns>
        private BusinessInfo GetFormBusinessInfo(GroupField groupField)
        {

            // Uses the metadata of the form that holds the group field. If that load does not
            // yield FormMetadata, it falls back to the parent view's business info, read through
            // the model when the parent is a common-filter view.
            if (groupField != null)
            {
                var baseInfo = MetaDataServiceHelper.Load(this.Context, groupField.GroupFormId, true) as FormMetadata;
                if (baseInfo != null)
                {
                    return baseInfo.BusinessInfo;
                }
            }
            BusinessInfo currBill = this.View.ParentFormView is Core.CommonFilter.ICommonFilterView
                ? ((Core.CommonFilter.ICommonFilterView)this.View.ParentFormView).Model.BillBusinessInfo
                : this.View.ParentFormView.BillBusinessInfo;
            return currBill;
        }

        

        /// <summary>
        /// Reads FKey and FName from model index row-1 and uses the current parent as the entry's
        /// parent id. A drill-down row is added only if its id is not already in the breadcrumb, so
        /// repeated double-clicks do not duplicate it. For a plain click, rows still selected mean
        /// the entry is added, flagged by whether it has children. No selected rows means the click
        /// cleared the selection, so the breadcrumb is cut back at the current parent.
        /// </summary>
        private void UpdateGroupLink(int row, bool isChildEntry = false)
        {
            var selectedRows = this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).GetSelectedRows();
            string id = Convert.ToString(this.Model.GetValue("FKey", row - 1));
            string name = Convert.ToString(this.Model.GetValue("FName", row - 1));
            string nextId = _parentId;
            if (isChildEntry)
            {
                var exist = GroupLink.FirstOrDefault(g => ((JSONObject)g)["id"].Equals(id));
                if (exist ==null)
                {
                    f8Service.AddGroupLink(id, name, nextId, isChildEntry);
                }
            }
            else
            {
                if (selectedRows.Count() > 0)
                {
                    f8Service.AddGroupLink(id, name, nextId, _parentNodeIndex.Contains(row - 1));
                }
                else
                {
                    f8Service.RemoveGroupLinkAfterId(nextId);
                }
            }
            this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
        }

        #endregion
    }
}
