/*
 * Drives a mobile picker over the groups of a grouped base-data form. The user walks down the
 * group tree level by level, or searches it by keyword, and then returns one group to the parent
 * view. OnInitialize resolves the group field from the open parameters. InitData then seeds the
 * shared F8GroupService with the group list and a breadcrumb link whose root is the current group.
 * AfterBindData and each later navigation call GetEntityData, which fetches the nodes below
 * _parentId and rebuilds the FGROUPENTITY rows. Row clicks, the breadcrumb bar and the search box
 * all edit that link. OK returns the link's last entry, while older clients return the
 * double-clicked row directly.
 */
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using DynamicObject = Kingdee.BOS.Orm.DataEntity.DynamicObject;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 分组基础资料选择插件
    /// </summary>
    [Description("移动分组代理字段用的F8列表插件")]
    public class MobileFormGroupEdit : AbstractMobilePlugin
    {
        private string _groupTable = String.Empty;

        private string _groupId = string.Empty;

        /// <summary>
        /// Nodes of the level being shown. GetTreeNodes or GetSearchTreeNodes refill it on each
        /// GetEntityData call, and the list rows are created from it in the same order.
        /// </summary>
        private List<TreeNode> _treeNodes = new List<TreeNode>();

        private const string C_GROUPENTRY = "FGROUPENTITY";

        /// <summary>
        /// Open-parameter flag. PreOpenForm sets it to 1; AfterBindData adds the OK menu when it
        /// reads "1" and then sets it to 0. The menu is therefore added once per opening, even when
        /// the page is reused from cache.
        /// </summary>
        private const string C_IS_INIT_GROUPENTRY = "IS_INIT_GROUPENTRY";

        /// <summary>
        /// Holds the state that all methods here share: the group list (FormGroups), the current
        /// group (CurrFormGroup) and the breadcrumb link (GroupLink).
        /// </summary>
        F8GroupService f8Service = new F8GroupService();

        GroupField _groupField; //当前分组字段

        /// <summary>
        /// Set once in OnInitialize. Older clients get a flat search list with no checkboxes and no
        /// drill-down, and a double-click returns the row at once.
        /// </summary>
        bool _isNewClient;

        string _selectedId;//当前选中的ID

        /// <summary>
        /// The level whose children are listed. It starts as the group field's key and changes
        /// through GetEntityData(parentId) and ResetGroupLink.
        /// </summary>
        string _parentId;//当前展开的ID

        /// <summary>
        /// Zero-based model row indexes of nodes that have children, rebuilt by each GetEntityData
        /// call. List events pass one-based rows, which is why lookups use row - 1.
        /// </summary>
        List<int> _parentNodeIndex = new List<int>();//可展开行ID

        #region property

        private string _keywords;//检索关键字

        /// <summary>
        /// 当前分组链
        /// </summary>
        private JSONArray GroupLink
        {
            get { return f8Service.GroupLink; }
        }

        /// <summary>
        /// 分组数据
        /// </summary>
        private JSONArray FormGroups
        {
            get { return f8Service.FormGroups; }
        }

        /// <summary>
        /// 获取带基础资料表单布局分录
        /// </summary>
        private Form BillForm
        {
            get
            {
                // 代理的基础资料的form对应的界面
                IDynamicFormView formView = base.View.ParentFormView;
                Form billForm = formView.BillBusinessInfo.GetForm();
                return billForm;
            }
        }
        #endregion

        public override void PreOpenForm(PreOpenFormEventArgs e)
        {
            //PreOpenForm时，把标记设置给自己，表示自己需要OnInitialize中初始化
            e.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 1);

            // 强制缓存当前窗口，避免F7基础资料重绘时，反复加载F7界面
            var oldOpenStyle = e.OpenParameter.GetCustomParameter("openstyle") as OpenStyle;
            // An openstyle that was already passed in is kept and only its CacheId is set;
            // otherwise a new one is created. Using the PageId as the CacheId is what lets GetView
            // find the same page below.
            var openStyle = oldOpenStyle ?? new OpenStyle();
            openStyle.CacheId = e.OpenParameter.PageId;
            e.OpenParameter.SetCustomParameter("openstyle", openStyle);

            //对于缓存已经被创建（如果基础资料F7界面没有销毁），会拷贝一份Parameter到已关闭界面里（隐藏父界面和F7界面），需要把旧界面指示为重新初始化
            IDynamicFormView cacheformView = e.ParentView.GetView(e.OpenParameter.PageId);
            // AfterBindData reads the flag from the view's own OpenParameter. For a cached page
            // that is this object, not e.OpenParameter, so it has to be marked as well.
            if (cacheformView != null)
            {
                cacheformView.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 1);
            }
        }

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            #region 分配参数
            // _GroupTable and _GroupId are copied as strings only when present; otherwise they
            // stay empty.
            if (e.Paramter.GetCustomParameter("_GroupTable") != null)
            {
                _groupTable = e.Paramter.GetCustomParameter("_GroupTable").ToString();
            }

            if (e.Paramter.GetCustomParameter("_GroupId") != null)
            {
                _groupId = e.Paramter.GetCustomParameter("_GroupId").ToString();
            }

            //从参数中获取groupField
            object gField = e.Paramter.GetCustomParameter("_groupField");
            // A _groupField parameter that is not a GroupField becomes null through the as cast.
            // In that case the key-and-form fallback below is not tried.
            if (gField != null)
            {
                _groupField = gField as GroupField;
            }
            else
            {
                //说明参数中无，则从特定参数取（参数中存在字段key和值，在参数列表中无法获取）
                GetCustGroupField(e.Paramter);
            }

            // With no group field resolved, _parentId stays null, and GetSelectedId turns that
            // into 0.
            if (_groupField != null)
                _parentId = _groupField.Key;
            #endregion

            _isNewClient = MobileServiceHelper.IsNewClient();

            // InitData has to run after the group field is resolved, because AddFormGroups is
            // given _groupField.
            InitData();

        }

        private void InitData()
        {
            #region 初始化设置界面数据
            //先清空分组数据
            if (f8Service.FormGroups != null && f8Service.FormGroups.Count > 0)
            {
                // The service lists are emptied first, so a later call does not add to groups or
                // links already held.
                f8Service.FormGroups.Clear();
            }

            if (f8Service.GroupLink != null && f8Service.GroupLink.Count > 0)
            {
                f8Service.GroupLink.Clear();
            }

            f8Service.AddFormGroups(_groupField);

            f8Service.InitCurrFormGroup();
            if (f8Service.CurrFormGroup != null && f8Service.CurrFormGroup.Count > 0)
            {
                //使用外部传入的分组Key和Name去设置初始化分组链，但是要保证与_selectedId保持一致，否则可能出现问题
                f8Service.AddGroupLink(f8Service.CurrFormGroup["id"].ToString(), f8Service.CurrFormGroup["name"].ToString(), "", true);
            }
            #endregion
            if (!_isNewClient)
            {
                // Older clients show the list without checkboxes.
                this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).IsShowCheckBox(false);
            }

        }

        /// <summary>
        /// 获取自定义的特殊参数，获取F8的分组类型。
        /// 自定义参数，不能在列表分配时分配如下字段，因此不能统一处理
        /// 请参照@MobileFormGroupDataController.cs 其中为"_groupFieldKey"，"_groupFormId"
        /// </summary>
        private void GetCustGroupField(DynamicFormOpenParameter parameter)
        {
            String fieldKey = Convert.ToString(parameter.GetCustomParameter("_groupFieldKey"));
            String groupFormId = Convert.ToString(parameter.GetCustomParameter("_groupFormId"));

            // Both keys must be non-blank; otherwise _groupField is left as it was.
            if (!string.IsNullOrWhiteSpace(fieldKey) && !string.IsNullOrWhiteSpace(groupFormId))
            {
                //先取得FormMetadata
                var formMetadata = Kingdee.BOS.ServiceHelper.MetaDataServiceHelper.Load(this.Context, groupFormId, true) as FormMetadata;
                if (formMetadata != null)
                {
                    _groupField = formMetadata.BusinessInfo.GetField(fieldKey) as GroupField;
                    if (_groupField != null)
                    {
                        // GroupFormId is taken from the parameter, so that GetFormBusinessInfo
                        // later loads this same form.
                        _groupField.GroupFormId = groupFormId;
                    }
                }
            }
        }

        /// <summary>
        /// 获取form的GetFormSchemaService
        /// </summary>
        /// <returns></returns>
        private BusinessInfo GetFormBusinessInfo()
        {
            string groupFormId = null;
            //要使用字段对应的的GroupFormId对应的form的GetFormSchemaService。这样获取的才是格式化的关键字
            if (_groupField != null)
            {
                groupFormId = _groupField.GroupFormId;
                var formMetadata = Kingdee.BOS.ServiceHelper.MetaDataServiceHelper.Load(this.Context, groupFormId, true) as FormMetadata;
                if (formMetadata != null)
                {
                    return formMetadata.BusinessInfo;
                }
            }

            BusinessInfo formBusinessInfo;
            // A common filter parent exposes its business info through its model rather than
            // directly.
            if (this.View.ParentFormView is ICommonFilterView)
            {
                var model = (this.View.ParentFormView as ICommonFilterView).Model as IDynamicFormModel;
                formBusinessInfo = model.BillBusinessInfo;
            }
            else
            {
                formBusinessInfo = this.View.ParentFormView.BillBusinessInfo;
            }

            return formBusinessInfo;
        }

        #region BillInit
        public override void AfterBindData(EventArgs e)
        {
            string flag = Convert.ToString(this.View.OpenParameter.GetCustomParameter(C_IS_INIT_GROUPENTRY));//这里要从自己身上取出来，从openParam再传递过去
            // Convert.ToString turns the int 1 set in PreOpenForm into "1". A missing flag gives
            // an empty string, and the menu is skipped.
            if (flag == "1")
            {
                //确定按钮
                this.AddOkBottomMenu();
                //本次创建完成后，把OpenParameter的flag还原成0，表示以后不用进行初始化操作了
                this.View.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 0);
            }

            // With no groups loaded, the list stays empty and no link is sent.
            if (FormGroups != null && FormGroups.Count > 0)
            {
                //初始化，可能有默认查询值
                _selectedId = GetInitF8Value();
                //绑定表体
                GetEntityData();

                // The link is sent after the rows are bound, so the breadcrumb starts at the root
                // group.
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
            }

        }

        /// <summary>
        /// 获取根据基础资料父界面标识获取默认传入的F8参数
        /// </summary>
        private string GetInitF8Value()
        {
            string initId = null;

            #region 从参数中获取
            //返回参数
            string param = this.View.OpenParameter.GetCustomParameter("SelectedRowIds") as string; //这个是Formid+"|"+entryId+","+..通过树节点或分组字段代理进入
            // Only the first comma-separated piece of SelectedRowIds is used, taken as is.
            if (param != null)
            {
                var array = param.Split(',');
                initId = array.Length > 0 ? array[0] : null;
            }
            else  //通过下拉F7进入
            {
                string fieldKey = this.View.OpenParameter.GetCustomParameter("FieldKey") as string;
                object fieldRow = this.View.OpenParameter.GetCustomParameter("FieldRow");
                //实体界面上传入的key，根据实体进行过滤，且这个是通过下拉按钮触发打开的
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldKey))
                {
                    object fieldValue = null;
                    IDynamicFormView parentView = this.View.ParentFormView;
                    parentView.BusinessInfo.GetField(fieldKey);

                    // A blank FieldRow gives -1, which reads a header field; any other value is
                    // taken as the entry row. For example, FieldRow "3" reads fieldKey in row 3.
                    int rowIndex = ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldRow) ? -1 : Convert.ToInt32(fieldRow);
                    if (rowIndex < 0)
                    {
                        fieldValue = parentView.Model.GetValue(fieldKey);
                    }
                    else
                    {
                        fieldValue = parentView.Model.GetValue(fieldKey, rowIndex);
                    }

                    if (fieldValue != null)
                    {
                        // Only a base-data value (a DynamicObject) supplies an id; any other value
                        // leaves initId null.
                        DynamicObject dyValue = fieldValue as DynamicObject;
                        if (dyValue != null)
                        {
                            initId = Convert.ToString(dyValue["id"]);
                        }
                    }
                }
            }
            #endregion
            return initId;
        }
        #endregion

        /// <summary>
        /// 根据parentId获取listview的分录数据
        /// </summary>
        private void GetEntityData(string parentId = null)
        {
            // Row indexes from the previous level are dropped first, because the rows are rebuilt
            // below.
            _parentNodeIndex.Clear();
            //当前展开的ID
            if (parentId != null)
            {
                _parentId = parentId;
            }

            //当前选中的token
            long selectId = GetSelectedId(_parentId);

            JSONObject curgroup = f8Service.CurrFormGroup;
            // Without a current group, nothing is rebuilt and the list keeps its old rows.
            if (curgroup == null) return;

            // The arrow is hidden for the whole list and shown again below, only on rows that have
            // children.
            this.View.GetControl("FFlowRightArrow").SetCustomPropertyValue("visible", false);
            _treeNodes.Clear();

            var selectRows = new List<int>();

            BusinessInfo formBusinInfo = GetFormBusinessInfo();

            bool isSearch = false;
            // Older clients always take the search path, even with no keywords, so they always
            // show full path names.
            if (!string.IsNullOrWhiteSpace(_keywords) || !_isNewClient)
            {
                GetSearchTreeNodes(formBusinInfo, _groupField, selectId);
                isSearch = true;
            }
            else
            {
                GetTreeNodes(formBusinInfo, _groupField, selectId);
            }

            // All rows are deleted and then recreated. idx is read before each new row, so it is
            // that row's zero-based index.
            Model.DeleteEntryData(C_GROUPENTRY);
            foreach (var item in _treeNodes)
            {
                bool isParentNode = item.cls == "parentnode";
                int idx = Model.GetEntryRowCount(C_GROUPENTRY);
                this.Model.CreateNewEntryRow(C_GROUPENTRY);
                this.Model.SetValue("FKey", item.id, idx);
                this.Model.SetValue("FNumber", item.Number, idx);
                this.Model.SetValue("FName", item.Name, idx);
                if (isSearch)
                {
                    this.Model.SetValue("FFullPathName", item.FullParentNamePath, idx);
                }
                // While keywords are set, no row is recorded as having children, so a double-click
                // cannot open a level from search results.
                if (isParentNode && string.IsNullOrWhiteSpace(_keywords))
                {
                    var styleItems = new JSONObject() { { "display", "-webkit-box" } };
                    // The list control numbers its rows from one, hence idx + 1 for the same row.
                    this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).SetCustomPropertyValue("FFlowRightArrow", "styleItems", styleItems, idx + 1);
                    _parentNodeIndex.Add(idx);
                }

                // _selectedId comes only from GetInitF8Value. The group passed in at opening is
                // therefore the only one preselected, and only when it appears on this level.
                if (item.id == _selectedId)
                {
                    selectRows.Add(idx);
                }
            }

            // An empty array is passed when no row matches.
            this.View.GetControl<MobileListViewControl>(C_GROUPENTRY).SetSelectRows(selectRows.ToArray());
            this.View.UpdateView(C_GROUPENTRY);
        }

        #region 获取节点

        /// <summary>
        /// 获取分组树的所有节点
        /// </summary>
        /// <param name="businInfo"></param>
        /// <param name="groupField"></param>
        /// <param name="parentGroupId"></param>
        private void GetTreeNodes(BusinessInfo businInfo, GroupField groupField, long parentGroupId)
        {
            //取出当前分组的所有组数据
            //增加对组ID字段的过滤设置
            GroupTreeParameter para = new GroupTreeParameter(businInfo, groupField, parentGroupId)
            {
                IsLookUp = false,
                IsFilterGroupID = groupField.IsFilterGroupId
            };
            // Nodes under parentGroupId returned by GetGroupNodesByPermission are appended to
            // _treeNodes in the order returned.
            var nodes = Kingdee.BOS.ServiceHelper.ListDataServiceHelper.GetGroupNodesByPermission(this.Context, para);
            foreach (TreeNode node in nodes)
            {
                _treeNodes.Add(node);
            }
        }

        /// <summary>
        /// 获取查询节点
        /// </summary>
        /// <param name="businInfo"></param>
        /// <param name="groupField"></param>
        /// <param name="parentGroupId"></param>
        private void GetSearchTreeNodes(BusinessInfo businInfo, GroupField groupField, long parentGroupId)
        {
            // The search is marked as a lookup. It carries the keywords in Tag and the group
            // form's id as ParentFormId.
            GroupTreeQueryParameter para = new GroupTreeQueryParameter(businInfo, groupField, parentGroupId)
            {
                Tag = _keywords,
                IsLookUp = true,
                ParentFormId = businInfo.GetForm().Id,
                IsFilterGroupID = groupField.IsFilterGroupId
            };
            var nodes = Kingdee.BOS.ServiceHelper.ListDataServiceHelper.SearchGroupTreeNodes(this.Context, para);
            foreach (TreeNode node in nodes)
            {
                _treeNodes.Add(node);
            }
        }
        #endregion

        /// <summary>
        /// 根据当前展开节点获取当前选中节点ID
        /// </summary>
        /// <param name="selectId"></param>
        private long GetSelectedId(string selectId)
        {
            // Returns 0 when the id is blank or equals the current group's id, which is the top
            // level. Otherwise it returns the parsed id: "1001" gives 1001, and a value that is
            // not a number gives 0 because TryParse fails.
            long tempselect = 0;
            //当根据上一级节点获取下一级时，就不需要把当前Id进行过滤了。
            if (!string.IsNullOrWhiteSpace(selectId) && !selectId.Equals(f8Service.CurrFormGroup["id"]))
            {
                long.TryParse(selectId, out tempselect);
            }
            return tempselect;
        }

        /// <summary>
        /// 更新选择的分组节点
        /// </summary>
        /// <param name="row"></param>
        /// <param name="isChildEntry">是否是子节点列表点击</param>
        private void UpdateGroupLink(int row, bool isChildEntry = false)
        {

            // The selection only decides between adding and removing. The id and name come from
            // the clicked row, converted from one-based to the model's zero-based index.
            int[] selectRows = (this.View.GetControl<MobileListViewControl>(C_GROUPENTRY)).GetSelectedRows();

            string id = Convert.ToString(this.Model.GetValue("FKey", row - 1));
            string name = Convert.ToString(Model.GetValue("FName", row - 1));
            string parentId = _parentId;
            // From a double-click on a row with children, the group is added only when the link
            // does not hold it yet. On a single click with a row selected, the row is added with a
            // flag saying whether it has children. With no row left selected, the links after
            // _parentId are removed.
            if (isChildEntry)
            {
                //更新分组链，判断有无，无则新增
                var value = GroupLink.FirstOrDefault(g => ((JSONObject)g)["id"].Equals(id));
                if (value == null)
                {
                    f8Service.AddGroupLink(id, name, parentId, true);
                }
            }
            else if (selectRows.Count() > 0)
            {
                //更新分组链
                f8Service.AddGroupLink(id, name, parentId, _parentNodeIndex.Contains(row - 1));
            }
            else  //未选择行时，即再次点击当前行，进行取消操作
            {
                f8Service.RemoveGroupLinkAfterId(parentId);
            }

            //GroupLink更新后，重新设置GroupLink属性
            this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);

        }

        private void ResetGroupLink()
        {
            // The listing returns to the top level, and only the first link, the root group, is
            // kept.
            _parentId = _groupField.Key;
            //这里需要清除GroupLink中的数据，否则重复删除，点击第一个时，会抛出异常。
            if (GroupLink.Count > 1)
            {
                //RemoveRange的第二个参数为要移除索引的个数，不是要移除索引的位置。
                GroupLink.RemoveRange(1, GroupLink.Count - 1);
                // The bar is updated only when something was removed.
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
            }
        }

        /// <summary>
        /// 添加底部栏确定按钮
        /// </summary>
        private void AddOkBottomMenu()
        {
            // Only newer clients get the OK button. Its key "navok" is handled in ButtonClick.
            if (_isNewClient)
            {
                JSONArray menus = new JSONArray();
                //添加底部栏确定按钮
                JSONObject mobMenu = new JSONObject();
                mobMenu.Add("key", "navok");
                mobMenu.Add("name", "确定");
                mobMenu.Add("fontcolor", "#FFFFFF");
                mobMenu.Add("backcolor", "rgb(70, 151, 239)");
                mobMenu.Add("type", "click");
                mobMenu.Add("index", 2);
                menus.Add(mobMenu);
                this.View.GetControl("FTabMenuField").SetCustomPropertyValue("extBottomMenuValue", menus);
            }
        }

        #region 事件
        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            // UpdateGroupLink reads the row as row - 1, so only positive rows are passed to it.
            if (e.Row > 0)
            {
                this.UpdateGroupLink(e.Row);
            }
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            //点击树节点，添加分类至分类链，并且进入其下级分类
            if (_isNewClient)
            {
                // e.Row is one-based, while _parentNodeIndex holds zero-based rows.
                bool isParentRow = _parentNodeIndex.Contains(e.Row - 1);
                this.UpdateGroupLink(e.Row, isParentRow);

                //双击行有对应的下级分组数据
                if (isParentRow)
                {
                    string key = (this.Model.GetValue("FKey", e.Row - 1)).ToString();
                    // The double-clicked group becomes _parentId, and its children replace the
                    // list.
                    GetEntityData(key);
                }
            }
            //低版本的双击事件，直接返回并关闭当前界面
            else
            {
                RowClickReturnResult();
            }
        }

        //底部栏菜单事件
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("navok"))
            {
                // Returns the last group in the link, or closes without a result if only the root
                // is there.
                this.ButtonClickReturnResult();
            }

            if (e.Key.EqualsIgnoreCase("Close"))
            {
                this.View.Close();
            }

            if (e.Key.EqualsIgnoreCase("Clear"))
            {
                // The parent receives a result marked "Clear" instead of selected rows.
                FormResult result = new FormResult("Clear");
                this.View.ReturnToParentWindow(result);
                this.View.Close();
            }
        }

        //导航栏扩展菜单事件
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            // The menu id is upper-cased, so any casing of FGROUPENTITY matches.
            if (e.MenuId.ToUpper() == C_GROUPENTRY)
            {
                string[] values = e.BarItemKey.Split('|');

                //数组的第一个元素表示导航栏，第2个为点击的元素Id
                if (values.Length == 3 && values[0].Equals("Mob$GroupCatalogCrumbNav") && f8Service.CurrFormGroup != null)
                {
                    // A key such as "Mob$GroupCatalogCrumbNav|1001|true" trims the link after
                    // group 1001 and then lists that group's children. If the third part is not
                    // "true", the link is left as it is and only the list changes.
                    if (values[2] == "true")
                    {
                        f8Service.RemoveGroupLinkAfterId(values[1]);
                    }

                    this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
                    GetEntityData(values[1]);
                }
            }
        }

        //输入框值改变事件
        public override void DataChanged(DataChangedEventArgs e)
        {
            if (e.Field.Key.EqualsIgnoreCase("FSearch"))
            {
                // A cleared box may send null, which reads as no keywords.
                _keywords = Convert.ToString(e.NewValue);
                // The link is reset to the root before the list is reloaded. With keywords present
                // it comes from the search query, not from the current level.
                ResetGroupLink();
                GetEntityData();
            }
        }
        #endregion


        #region 返回数据

        private void ButtonClickReturnResult()
        {
            int selectedRow = this.Model.GetEntryCurrentRowIndex(C_GROUPENTRY);
            //如果分组链只有一个，则表示为TOP分组节点
            if (GroupLink.Count > 1)
            {
                // For a link [root, A, B], B's id is returned together with the list's current row
                // index and this form's id.
                var lastGroup = GroupLink[GroupLink.Count - 1];
                string selectedPrimaryKeyValue = ((JSONObject)lastGroup)["id"].ToString();
                ListSelectedRowCollection rows = new ListSelectedRowCollection();
                rows.Add(new ListSelectedRow(selectedPrimaryKeyValue, string.Empty, selectedRow, this.View.BusinessInfo.GetForm().Id));
                FormResult result = new FormResult(rows);
                this.View.ReturnToParentWindow(result);
                this.View.Close();
                return;
            }
            // If the link holds only the root, no group was chosen, so the view closes without a
            // result.
            this.View.Close();
        }

        /// <summary>
        /// 双击返回1.8和4.2版，直接关闭
        /// </summary>
        private void RowClickReturnResult()
        {
            int row = this.Model.GetEntryCurrentRowIndex(C_GROUPENTRY);
            // The current row index is zero-based, as the model's entry rows are.
            DynamicObject entryRow = this.Model.GetEntityDataObject(this.View.BusinessInfo.GetEntity(C_GROUPENTRY), row);
            // If there is no entry row at that index, nothing is returned and the view stays open.
            if (entryRow != null)
            {
                ListSelectedRowCollection rows = new ListSelectedRowCollection();
                rows.Add(new ListSelectedRow(entryRow["Key"].ToString(), string.Empty, row, this.View.BusinessInfo.GetForm().Id));
                FormResult result = new FormResult(rows);
                this.View.ReturnToParentWindow(result);
                this.View.Close();
            }
        }
        #endregion

    }
}
