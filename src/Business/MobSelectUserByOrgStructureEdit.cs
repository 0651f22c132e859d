/*
 * Runs a mobile contact picker: the user moves from organizations into departments and ticks
 * contacts, or searches by keyword. Client requests and button clicks come in through
 * AfterMobileClientRequest and ButtonClick. Each reload rebuilds the org or department list, the
 * breadcrumb nav and the user list through the shared MobSelectContactHelper, which also holds the
 * selected-user dictionary. The current org and department ids, the nav list and the no-data flag
 * are state that every load reads and updates. OnInitialize must run first to create the helper;
 * AfterBindData hides the panels, and the page's loadedPage request then fills them.
 */
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// Holds picker state for one view. The helper is created in OnInitialize, and most handlers
    /// use the _selectContactHelper field directly, so the property below is only a fallback.
    /// </summary>
    [Description("移动-按组织架构选择联系人")]
    public class MobSelectUserByOrgStructureEdit : AbstractMobilePlugin
    {
        #region 字段
        /// <summary>
        /// Breadcrumb entries, each a JSONObject with orgId, deptId and name. AddToNavList appends
        /// to it, ChangeOrgNav cuts its tail, and LoadNavInPage sends the whole list to the page.
        /// </summary>
        private readonly List<JSONObject> _navList = new List<JSONObject>();
        /// <summary>
        /// Keys of the page controls that the Show methods toggle and the helper fills; they must
        /// match the control keys on the form layout.
        /// </summary>
        private readonly string FSELECTEDUSERLABLEKEY = "FSELECTEDUSERLABLE";
        private readonly string FNAVFLOWLAYOUTKEY = "FNAVFLOWLAYOUT";
        private readonly string FUSERLISTFLOWLAYOUTKEY = "FUSERLISTFLOWLAYOUT";
        private readonly string FORGFLOWLAYOUTKEY = "FORGFLOWLAYOUT";
        private readonly string FSEARCHFLOWLAYOUTKEY = "FSEARCHFLOWLAYOUT";
        private readonly string FNODATAFLOWLAYOUT = "FNODATAFLOWLAYOUT";

        private MobSelectContactHelper _selectContactHelper;
        
        /// <summary>
        /// Current organization and department. 0 in either means none is chosen, and the loaders
        /// compare against _defaultOrgId and _defaultDeptId, both 0.
        /// </summary>
        private int _orgId;
        private int _deptId;

        // 是否无数据
        private bool _noData;
        // 是否多选
        private bool _isMultiSelect;

        // 默认权限组织
        private readonly int _defaultOrgId = 0;
        // 默认权限部门
        private readonly int _defaultDeptId = 0;
        //是否共享
        private bool _isShare;

        //搜索关键字
        private string _searchKey = string.Empty;

        /// <summary>
        /// Set by SearchUser and by the client's isSearch request.
        /// </summary>
        private bool _isSearch;
        #endregion 字段

        #region 属性
        protected MobSelectContactHelper SelectContactHelper
        {
            get
            {
                // Builds the helper on first use if OnInitialize has not already done so.
                // GetMobSelectContactHelper also stores it in the field.
                return _selectContactHelper ?? this.GetMobSelectContactHelper();
            }
        }
        protected int OrgId { get => _orgId; set => _orgId = value; }

        protected int DeptId { get => _deptId; set => _deptId = value; }

        protected IList<JSONObject> NavList => _navList;

        protected bool NoData { get => _noData; set => _noData = value; }

        protected bool IsMultiSelect { get => _isMultiSelect; set => _isMultiSelect = value; }

        protected string SearchKey
        {
            get => _searchKey;
            set => _searchKey = value;
        }

        protected bool IsSearch
        {
            get => _isSearch;
            set => _isSearch = value;
        }

        /// <summary>
        /// Passed to both contact queries. Starts true and is overwritten from the IncludeSelf open
        /// parameter in OnInitialize.
        /// </summary>
        protected bool IncludeSelf = true;

        /// <summary>
        /// User ids filtered out of both browse and search results. Stays an empty list unless the
        /// ExcludeUsers parameter is supplied.
        /// </summary>
        private List<string> _excludeUsers = new List<string>();
        #endregion 属性

        #region  事件

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            // The open parameters are read here, once, and the helper is built before
            // AfterBindData and the request handlers use _selectContactHelper.
            GetIsMultiSelect();
            this.GetMobSelectContactHelper();
            IsIncludeSelf();
            GetExcludeUsers();
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // Checks whether the department form uses the shared strategy. If it does,
            // LoadOrgDeptInPage skips the organization list and lists departments even when no org
            // is chosen. If the metadata or its form is missing, _isShare stays false.
            var dbFormMeta = MetaDataServiceHelper.Load(this.Context, "BD_Department", true) as FormMetadata;
            if (dbFormMeta != null && dbFormMeta.BusinessInfo != null)
            {
                var tForm = dbFormMeta.BusinessInfo.GetForm();
                _isShare = tForm != null && tForm.StrategyType == BosStrategyType.Share;
            }

            // All four panels start hidden. They are filled only after the page sends loadedPage,
            // which reaches OnLoadedPageAction.
            this.ShowNav(false);
            this.ShowOrgList(false);
            this.ShowUserList(false);
            this.ShowNoData(false);
            this.LoadHtmlTemplate();
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);

            switch (e.Key)
            {
                // 选择人员
                case "selectUser":
                    // Blank or missing values become an empty string before they reach the helper.
                    var selectUser = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    ChangeSelectUser(selectUser, true);
                    break;
                // 取消选择人员
                case "cancleUser":
                    var cancelUser = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    ChangeSelectUser(cancelUser, false);
                    break;
                case "loadedPage":
                    this.OnLoadedPageAction();
                    break;
                case "selectOrg":
                    // A value that is not a JSONObject becomes null; OnSelectOrg then keeps the
                    // current ids and only reloads.
                    this.OnSelectOrg(e.Value as JSONObject);
                    break;
                case "showSelectedUser":
                    this.ShowSelectedUserForm();
                    break;
                // 选择导航
                case "changeOrgNav":
                    this.ChangeOrgNav(e.Value as JSONObject);
                    break;
                //点击搜索的文本框事件
                case "searchText":
                    // The key is kept so that later searchMore requests page through the same
                    // query.
                    _searchKey = e.Value == null ? string.Empty : e.Value.ToString();
                    SearchUser(_searchKey);
                    break;
                case "searchMore":
                    int pageIndex;
                    // The value carries the page index. A non-numeric value ends the request
                    // without loading anything.
                    var result = int.TryParse(e.Value.ToString(),out pageIndex);
                    if (!result)
                    {
                        return;
                    }
                    SearchUser(_searchKey, pageIndex);
                    break;
                case "isSearch":
                    // Only a boolean true sets the flag. The current org or department view is
                    // then reloaded with unchanged ids.
                    _isSearch = e.Value.Equals(true);
                    this.OnSelectOrg(null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 单击
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            if (e.Key == null)
            {
                return;
            }

            // Keys are upper-cased, so the match ignores the case of the incoming key.
            var key = e.Key.ToUpper();
            switch (key)
            {
                case "FCLOSEBUTTON":
                    CloseForm();
                    break;
                case "FOKBUTTON":
                    Submit();
                    break;
                default: break;
            }
        }
        #endregion 事件

        // 获取是否多选
        protected virtual void GetIsMultiSelect()
        {
            var customParams = View.OpenParameter.GetCustomParameters();
            customParams.TryGetValue("isMultiSelect", out object isMultiSelect);
            // Only a boxed boolean true turns on multi-select. A missing parameter, or the string
            // "true", leaves it off, because object.Equals checks the type as well as the value.
            _isMultiSelect = isMultiSelect != null && isMultiSelect.Equals(true);
        }

        protected virtual void IsIncludeSelf()
        {
            object includeSelf = View.OpenParameter.GetCustomParameter("IncludeSelf");
            // A missing parameter means include. Any value other than boolean true means exclude.
            this.IncludeSelf = includeSelf == null || true.Equals(includeSelf);
        }

        protected virtual void GetExcludeUsers()
        {
            if (View.OpenParameter.GetCustomParameter("ExcludeUsers") != null)
            {
                _excludeUsers = View.OpenParameter.GetCustomParameter("ExcludeUsers") as List<string>;
            }
        }

        // 改变导航
        protected virtual void ChangeOrgNav(JSONObject param)
        {
            // Drops the nav entry at index and every entry after it, then reloads. AddToNavList
            // then adds the entry for the chosen org or department again, so the breadcrumb ends
            // at it.
            param.TryGetValue("index", 0, out int index);

            // Example: with [All, Org 5, Dept 12] and index 1, two entries are removed, leaving
            // [All], and loading org 5 appends it again. An index at or past the end removes
            // nothing.
            var removeCountInNavList = _navList.Count - index;
            if (removeCountInNavList > 0)
            {
                _navList.RemoveRange(index, removeCountInNavList);
            }

            // The same param supplies the orgId and deptId that OnSelectOrg reads.
            OnSelectOrg(param);
        }

        // 获取MobSelectContactHelper
        protected virtual MobSelectContactHelper GetMobSelectContactHelper()
        {
            // Passes the opener's selectedUser dictionary to the helper. The value is null if that
            // parameter is absent or of another type. Storing the helper in the field lets later
            // calls reuse it.
            var selectedUserDict = View.OpenParameter.GetCustomParameter("selectedUser") as Dictionary<string, JSONObject>;

            _selectContactHelper = new MobSelectContactHelper(View, selectedUserDict);

            return _selectContactHelper;
        }

        // 关闭页面
        protected virtual void CloseForm()
        {
            // Asks the parent to refresh but sends no selection. The view closes whether or not it
            // has a parent.
            if (View.ParentFormView != null)
            {
                var param = new JSONObject();
                param["needRefresh"] = true;

                View.ReturnToParentWindow(param);
            }
            View.Close();
        }

        // 提交数据
        protected virtual void Submit()
        {
            if (View.ParentFormView != null)
            {
                var param = new JSONObject();
                param["isSubmit"] = true;
                // Returns isSubmit with the helper's selected-user dictionary.
                // MobSelectedContactEdit.Submit sends the same pair, and the callback in
                // ShowSelectedUserForm reads isSubmit.
                param["selectedUserDict"] = _selectContactHelper.SelectedUserDict;

                View.ReturnToParentWindow(param);
            }
            View.Close();
        }
        // 显示Nav
        protected virtual void ShowNav(bool isShow)
        {
            View.GetControl(FNAVFLOWLAYOUTKEY).Visible = isShow;
            View.UpdateView(FNAVFLOWLAYOUTKEY);
        }
        
        // 填充用户列表到页面
        protected virtual void LoadUserListInPage()
        {
            // Stays false unless the query returns users after exclusion, so an empty department
            // leaves the user panel hidden.
            bool showList = false;

            JSONObject userListParams = new JSONObject();
            userListParams["isMultiSelect"] = _isMultiSelect;
            userListParams["selectedUser"] = SelectContactHelper.SelectedUserDict;

            // Because _defaultOrgId is 0, this holds for any org id of 0 or more, as long as a
            // department is chosen; users are listed only inside a department. Example: org 0 with
            // dept 12 loads users, while org 5 with dept 0 takes the else branch.
            if ((_orgId > 0 || _orgId == _defaultOrgId) && _deptId > 0)
            {
                //联系人的数据都在主账套底下
                JSONArray users = _selectContactHelper.GetContactsByOrgDept(Context, _orgId, _deptId, IncludeSelf);
                
                // Removes users whose id is in _excludeUsers. Entries with an empty id are kept.
                if (users != null && users.Count > 0 && !ListUtils.IsEmpty(_excludeUsers))
                {
                    users.RemoveAll(user =>
                    {
                        return !StringUtils.IsEmpty(((JSONObject)user).GetString("id")) && _excludeUsers.Contains(((JSONObject)user).GetString("id"));
                    });
                }
                showList = users != null && users.Count > 0;
                userListParams["showCheckeBtn"] = true;
                userListParams["isClickAction"] = true;
                userListParams["list"] = users;
                
                _selectContactHelper.LoadSelectUserListInPage(FUSERLISTFLOWLAYOUTKEY, userListParams);
            }
            else
            {
                // No department is chosen: the helper still gets a call, but with a null list, and
                // the panel is hidden below.
                userListParams["list"] = null;
                _selectContactHelper.LoadSelectUserListInPage(FUSERLISTFLOWLAYOUTKEY, userListParams);
            }

            this.ShowUserList(showList);

            // _noData stays true only if the earlier loaders in this pass also found nothing.
            // LoadOrgDeptInPage sets it to true first.
            _noData = _noData && !showList;
        }

        // 显示UserList
        protected virtual void ShowUserList(bool isShow)
        {
            View.GetControl(FUSERLISTFLOWLAYOUTKEY).Visible = isShow;
            View.UpdateView(FUSERLISTFLOWLAYOUTKEY);
        }
     
        // 显示已选人员窗口 SelectedUserForm
        protected virtual void ShowSelectedUserForm()
        {
            var selectedUserMsg = _selectContactHelper.GetSelectedUserMsg();

            // The callback runs when the opened form returns. The count label is refreshed every
            // time; then needRefresh reloads the org or department page, and isSubmit also submits
            // this form, passing the selection on to its own parent.
            _selectContactHelper.ShowSelectedUserForm(selectedUserMsg, (res) =>
            {
                //如果在已选页面操作了，需要刷新已选数量
                this.UpdateSelectedUserInfoInPage();

                var resultParam = res.ReturnData as JSONObject;
                if (resultParam == null)
                {
                    return;
                }
                // MobSelectedContactEdit returns needRefresh from its close button and isSubmit
                // from its OK button, and these are the two keys checked here.
                if (resultParam.TryGetValue("needRefresh", false, out bool needRefresh))
                {
                    // 如果在已择页面操作了，需要刷新已选数量
                    if (needRefresh)
                    {
                        // 更新组织架构页面
                        this.LoadOrgDeptInPage();
                    }
                }
                //在已选页面确定
                if (resultParam.TryGetValue("isSubmit", false, out bool isSubmit))
                {
                    if (isSubmit)
                    {
                        Submit();
                    }
                }
            });
        }

        // 选择组织事件
        protected virtual void OnSelectOrg(JSONObject param)
        {
            if (param != null)
            {
                // A missing key resets that id to 0. So a param with only orgId goes back to the
                // org level with no department.
                param.TryGetValue("orgId", 0, out _orgId);
                param.TryGetValue("deptId", 0, out _deptId);
            }

            LoadOrgDeptInPage();
        }

        // 更新组织到页面
        protected virtual void LoadOrgDeptInPage()
        {
            // _noData starts true, and each loader below clears it when it shows something. The
            // no-data panel therefore appears only when no organizations, departments or users
            // were found.
            _noData = true;
            //共享加载单页面，不是共享，且未选择单位，默认加载单位页面
            if (!_isShare && _orgId <= 0)
            {
                // Not shared and no org chosen: show organizations. Otherwise (shared mode, or an
                // org is picked) the nav step is recorded and departments are listed, so in shared
                // mode org 0 lists departments directly.
                LoadOrgListInPage();
            }
            else
            {
                AddToNavList(_orgId, _deptId);

                LoadDepartmentListInPage(_orgId, _deptId);
            }

            LoadNavInPage();
            LoadUserListInPage();

            ShowNoData(_noData);
        }

        // 更新部门到页面
        protected virtual void LoadDepartmentListInPage(int orgId, int deptId)
        {
            // Departments under the given org and department. The list is sent with type "dept"
            // and its orgId so that it can be told apart from the "org" list.
            var deptList = _selectContactHelper.GetDepartmentsByOrgId(Context, orgId, deptId);

            bool showOrgList = deptList != null && deptList.Count > 0;
            this.ShowOrgList(showOrgList);

            _noData = _noData && !showOrgList;

            var listParams = new JSONObject();
            listParams["type"] = "dept";
            listParams["orgId"] = orgId;
            listParams["list"] = deptList;

            _selectContactHelper.LoadOrganizationsInPage(FORGFLOWLAYOUTKEY, listParams);
        }

        // 添加到导航列表中
        protected virtual void AddToNavList(int orgId, int deptId)
        {
            JSONObject navItem = null;
            // Returns early when the last entry already points at the same org and department, so
            // repeated reloads of one level do not stack duplicates.
            var lastNav = _navList.LastOrDefault();
            if (lastNav != null)
            {
                lastNav.TryGetValue("orgId", 0, out int lastOrgId);
                lastNav.TryGetValue("deptId", 0, out int lastDeptId);

                if (lastOrgId == orgId && lastDeptId == deptId)
                {
                    return;
                }
            }
            // 部门为最后一级的时
            if (deptId == _defaultDeptId)
            {
                // 存在这个组织，或者是全局默认组织
                if (_selectContactHelper.OrganizationDict.TryGetValue(Convert.ToString(orgId), out JSONObject selectedOrg) || orgId == _defaultOrgId)
                {
                    // The first org-level visit seeds an empty breadcrumb with the root item at
                    // org 0 and department 0. Tapping the root (index 0) clears the list, and this
                    // branch puts the root back.
                    if (_navList.Count < 1)
                    {
                        var allItem = new JSONObject();
                        allItem["orgId"] = 0;
                        allItem["deptId"] = 0;
                        allItem["name"] = ResManager.LoadKDString("全部", "00215424030037510", SubSystemType.MOBILE);
                        _navList.Add(allItem);
                    }
                    // 默认权限组织，不添加进去
                    if (orgId > 0)
                    {
                        navItem = CreateNavItem(orgId, deptId, selectedOrg);
                    }
                }
            }
            // A department found in DepartmentDict gets an entry under its own name. An unknown
            // department or org leaves navItem null, and nothing is appended. Example: from an
            // empty list, org 5 gives [All, Org 5], and then dept 12 gives [All, Org 5, Dept 12].
            if (deptId > 0 && _selectContactHelper.DepartmentDict.TryGetValue(Convert.ToString(deptId), out JSONObject selectedDept))
            {
                navItem = CreateNavItem(orgId, deptId, selectedDept);
            }
            if (navItem == null)
            {
                return;
            }
            _navList.Add(navItem);
        }

        // 创建导航项
        protected virtual JSONObject CreateNavItem(int orgId, int deptId, JSONObject dataItem, string nameKey = "name")
        {
            var navItem = new JSONObject();
            navItem["orgId"] = orgId;
            navItem["deptId"] = deptId;
            // The name falls back to an empty string when the data item lacks nameKey.
            dataItem.TryGetValue(nameKey, string.Empty, out string name);
            navItem["name"] = name;

            return navItem;
        }

        // 改变选择的人员
        protected virtual void ChangeSelectUser(string userId, bool isSelected)
        {
            // Updates the helper's selection and refreshes the count label. In single-select mode
            // it then submits at once, whether the change was a select or a cancel.
            _selectContactHelper.ChangeSelectUser(userId, isSelected);

            _selectContactHelper.UpdateSelectedUserInfoInPage(FSELECTEDUSERLABLEKEY);
            if (!this._isMultiSelect)
            {
                this.Submit();
            }
        }

        // 显示导航到页面
        protected virtual void LoadNavInPage()
        {
            // The nav panel is hidden while the breadcrumb is empty, as on the organization list
            // before any org is chosen.
            bool showNav = _navList.Count > 0;
            ShowNav(showNav);

            JSONObject navParams = new JSONObject();
            navParams["list"] = _navList;

            _selectContactHelper.LoadNavInPage(FNAVFLOWLAYOUTKEY, navParams);
        }
        
        // 加载html模板
        protected virtual void LoadHtmlTemplate()
        {
            // In order: the template, then page init, then the count label, then the search and
            // count-label bindings.
            _selectContactHelper.LoadHtmlTemplate();

            this.InitPage();
            
            this.InitSelectedUserTotalTextInPage();

            _selectContactHelper.BindSearchInPage(FSEARCHFLOWLAYOUTKEY);
            _selectContactHelper.BindSelectedUserCountActionInPage(FSELECTEDUSERLABLEKEY);
        }
        // 初始化页面方法
        protected virtual void InitPage(bool useLoadedAction = true)
        {
            var initParams = new JSONObject();
            // The flag is sent with the page init. Filling the lists is left to the page's later
            // loadedPage request.
            initParams["useLoadedAction"] = useLoadedAction;
            initParams["language"] = _selectContactHelper.GetLanguageJson();

            _selectContactHelper.InitPage(initParams);
        }

        // 更新组织列表到页面
        protected virtual void LoadOrgListInPage()
        {
            var initParams = new JSONObject();
            initParams["type"] = "org";
            initParams["list"] = _selectContactHelper.OrganizationList;

            _selectContactHelper.LoadOrganizationsInPage(FORGFLOWLAYOUTKEY, initParams);

            // The org panel and the no-data flag depend on whether the helper has any
            // organizations.
            bool showOrgList = _selectContactHelper.OrganizationList != null && _selectContactHelper.OrganizationList.Count > 0;
            this.ShowOrgList(showOrgList);

            _noData = _noData && !showOrgList;
        }
        // 加载页面完成动作
        protected void OnLoadedPageAction()
        {
            // Fills every panel for the current ids. LoadOrgDeptInPage itself also reloads the nav
            // and the users, and the helper is told last that the page has loaded.
            this.LoadUserListInPage();
            this.LoadOrgDeptInPage();
            this.LoadNavInPage();
            this.UpdateSelectedUserInfoInPage();
            _selectContactHelper.OnLoadedPage(null);
        }
        /// <summary>
        /// 更新已选人员个数到页面
        /// </summary>
        protected void InitSelectedUserTotalTextInPage()
        {
            // The count is wrapped in the span format given here.
            var selectedUserMsg = _selectContactHelper.GetSelectedUserMsg(@"<span>{0}</span>");
            View.GetControl(FSELECTEDUSERLABLEKEY).SetValue(selectedUserMsg);
            View.UpdateView(FSELECTEDUSERLABLEKEY);
        }

        /// <summary>
        /// 更新已选人员到页面
        /// </summary>
        protected void UpdateSelectedUserInfoInPage()
        {
            _selectContactHelper.UpdateSelectedUserInfoInPage(FSELECTEDUSERLABLEKEY);
        }

        /// <summary>
        /// 是否显示组织选择列表项
        /// </summary>
        /// <param name="isShow"></param>
        protected void ShowOrgList(bool isShow)
        {
            View.GetControl(FORGFLOWLAYOUTKEY).Visible = isShow;
            View.UpdateView(this.FORGFLOWLAYOUTKEY);
        }

        /// <summary>
        /// 是否显示无列表内容模块
        /// </summary>
        /// <param name="isShow"></param>
        protected void ShowNoData(bool isShow)
        {
            View.GetControl(FNODATAFLOWLAYOUT).Visible = isShow;
            View.UpdateView(this.FNODATAFLOWLAYOUT);
        }

        /// <summary>
        /// 关键字搜索
        /// </summary>
        /// <param name="searchKey"></param>
        /// <param name="pageIndex"></param>
        /// <param name="limit"></param>
        protected virtual void SearchUser(string searchKey, int pageIndex = 0, int limit = 10)
        {
            // Switches to search mode: the user panel is shown and the org or department list is
            // hidden. The query is limited to the current org and department.
            _isSearch = true;

            ShowSearchUser(true);

            //联系人的数据都在主账套底下
            JSONArray users = SelectContactHelper.SearchContactsByDept(Context, searchKey, pageIndex, limit, 2052, IncludeSelf, _orgId, _deptId);

            // Same exclusion as in browsing, so a page can come back with fewer than limit
            // entries.
            if (users != null && users.Count > 0 && !ListUtils.IsEmpty(_excludeUsers))
            {
                users.RemoveAll(user =>
                {
                    return !StringUtils.IsEmpty(((JSONObject)user).GetString("id")) && _excludeUsers.Contains(((JSONObject)user).GetString("id"));
                });
            }

            var userListParams = new JSONObject();
            userListParams["showCheckeBtn"] = true;
            userListParams["isClickAction"] = true;
            userListParams["type"] = "search";
            // page and size mark which slice this is. searchMore later passes a new index with the
            // same stored key.
            userListParams["page"] = pageIndex;
            userListParams["size"] = limit;
            userListParams["list"] = users;
            userListParams["isMultiSelect"] = _isMultiSelect;
            userListParams["selectedUser"] = SelectContactHelper.SelectedUserDict;

            SelectContactHelper.LoadSelectUserListInPage(FUSERLISTFLOWLAYOUTKEY, userListParams);
        }

        /// <summary>
        /// 显示搜索到的用户
        /// </summary>
        protected virtual void ShowSearchUser(bool isShow)
        {
            View.GetControl(FUSERLISTFLOWLAYOUTKEY).Visible = isShow;
            View.UpdateView(FUSERLISTFLOWLAYOUTKEY);
            // Here the org list is always shown in the opposite state to the user list.
            ShowOrgList(!isShow);
        }
    }
}
