/*
 * Drives a mobile contact picker: users search contacts, browse an org structure or pick from
 * their own past selections, and the chosen users go back to the calling form. Initialization
 * reads the open parameters (multi-select, include-self, excluded ids) and creates the shared
 * helper. That helper holds the selected-user dictionary and renders every list on the page.
 * Client requests and button clicks then route to the search, select, clear-history and close
 * handlers. Past picks are loaded when the form is created, ranked and shown first. On submit,
 * each returned user's history record is incremented or created.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using static Kingdee.BOS.Workflow.Models.EnumStatus;
using Kingdee.BOS.Workflow.Models.Mobile;
using Kingdee.BOS.Workflow.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("移动-选择联系人")]
    public class MobSelectContactEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Key of the flow layout holding search and history results; ShowSearchUser and the
        /// clearHistory request toggle its visibility.
        /// </summary>
        private const string FSEARCHRESULTFLOWLAYOUT = "FSEARCHRESULTFLOWLAYOUT";

        /// <summary>
        /// Upper bound on the users taken from history when the form opens; it is also the page
        /// size used for that history list.
        /// </summary>
        private const int _selectCount = 20;
        /// <summary>
        /// Set in OnInitialize; the handlers that run later read this field directly and rely on it
        /// being set by then.
        /// </summary>
        private MobSelectContactHelper _selectContactHelper;

        /// <summary>
        /// Resolved from the AssignId open parameter; it stays null when that parameter is absent,
        /// which drops the per-object filter on history.
        /// </summary>
        private string _objectTypeId;
        private string _searchKey = string.Empty;
        private UserSelectType _selectType;
        /// <summary>
        /// Current user's history rows for the active select type, sorted by count and then by
        /// modify date; Submit matches picks against them so known users are updated instead of
        /// inserted.
        /// </summary>
        private DynamicObject[] _userSelectArray;
        private MobileWfUserSettingModel _wfUserSettingModel;
        private bool _isMultiSelect;
        /// <summary>
        /// True while search or history results are on screen; OnClose and the org-structure
        /// callback branch on it.
        /// </summary>
        private bool _isSearch;

        /// <summary>
        /// Set by IsIncludeSelf and passed to every contact search and to the org-structure picker.
        /// </summary>
        protected bool IncludeSelf = true;

        private List<string> _excludeUsers = new List<string>();

        /// <summary>
        /// When the field is still null, a new helper is created and stored before it is returned.
        /// </summary>
        protected MobSelectContactHelper SelectContactHelper => _selectContactHelper ?? GetMobSelectContactHelper();

        protected MobileWfUserSettingModel WfUserSettingModel
        {
            get
            {
                if (_wfUserSettingModel != null)
                {
                    return _wfUserSettingModel;
                }
                // Loaded once and cached for the form's lifetime; a null from the service becomes
                // a default model, so callers read IsUserHistoryByBill without a null check.
                _wfUserSettingModel = MobileServiceHelper.LoadWorkflowUserSettings(View.Context, View.Context.UserId) ?? new MobileWfUserSettingModel();
                return _wfUserSettingModel;
            }
        }
        /// <summary>
        /// 是否为多选
        /// </summary>
        protected bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => _isMultiSelect = value;
        }

        /// <summary>
        /// 搜索关键字
        /// </summary>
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

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // GetMobSelectContactHelper stores the helper in _selectContactHelper, which every
            // later event handler uses.
            GetIsMultiSelect();
            GetMobSelectContactHelper();
            IsIncludeSelf();
            GetExcludeUsers();
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // The template is set up first because it hides the results layout, which
            // InitUserSelectRecord may then fill with history and show again.
            LoadHtmlTemplate();
            InitUserSelectRecord();
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // Renders the current selection summary into the label, wrapping the value in a span
            // through this format string.
            string msg = _selectContactHelper.GetSelectedUserMsg("<span>{0}</span>");

            View.GetControl("FSELECTEDUSERLABLE").SetValue(msg);
            View.UpdateView("FSELECTEDUSERLABLE");
        }

        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);

            switch (e.Key)
            {
                //搜索用户
                case "searchText":
                    // The key is kept so that searchMore paging and later refreshes repeat the
                    // same query; a new search always starts at page 0.
                    _searchKey = e.Value?.ToString() ?? string.Empty;
                    SearchUser(_searchKey);
                    break;
                case "searchMore":
                    // A non-numeric page value ends the request without loading anything; each
                    // further page loads 10 users.
                    if (!int.TryParse(e.Value.ToString(), out var nextPage))
                    {
                        return;
                    }
                    SearchUser(_searchKey, nextPage, 10);
                    break;

                case "selectUser":
                    // A blank value becomes an empty id, which is still handed to
                    // ChangeSelectUser.
                    var userId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    ChangeSelectUser(userId, true);
                    break;

                //移除已选择用户
                case "cancleUser":
                    var deleteId = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    ChangeSelectUser(deleteId, false);
                    break;

                case "loadedPage":
                    OnLoadedPageAction();
                    break;

                //查看组织架构
                case "showOrgStructure":
                    ShowOrgStructureForm();
                    break;

                //查看已选择
                case "showSelectedUser":
                    ShowSelectedUserForm();
                    break;
                case "isSearch":
                    // Only a boxed bool true sets the flag; any other value, including the string
                    // "true", clears it.
                    _isSearch = e.Value.Equals(true);
                    break;
                case "showClearHistoryTips":
                    var showtype = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    // The client must send an enum member name or its numeric string, which
                    // Enum.Parse turns into the select type.
                    ShowClearHistoryTips((UserSelectType)Enum.Parse(typeof(UserSelectType), showtype));
                    break;
                case "clearHistory":
                    var cleartype = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    ClearHistory((UserSelectType)Enum.Parse(typeof(UserSelectType), cleartype));
                    // After the history is deleted, the current selection is also cleared and the
                    // result list is hidden, so no stale entries stay visible.
                    ClearSelectUser();
                    View.GetControl(FSEARCHRESULTFLOWLAYOUT).Visible = false;
                    View.UpdateView(FSEARCHRESULTFLOWLAYOUT);
                    break;
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            if (e.Key == null)
            {
                return;
            }

            // Keys are upper-cased so button keys match regardless of case; keys not listed here
            // are ignored.
            var key = e.Key.ToUpper();
            switch (key)
            {
                case "FCLOSEBUTTON":
                    OnClose();
                    break;
                case "FOKBUTTON":
                    Submit();
                    break;
                case "POPCLOSEFORM":
                    OnClose();
                    break;
            }
        }

        private void ShowClearHistoryTips(UserSelectType selectType)
        {
            var jsonobj = _selectContactHelper.GetClearHistoryJson(selectType);
            View.InvokeMobileClientJsMethod("MOB_SelectContactTpl.showLayer", jsonobj);
        }

        protected virtual void ClearHistory(UserSelectType selectType)
        {
            // All deletes every record the current user created, of every type; any other type
            // deletes only rows with that FSelectType.
            if (selectType == UserSelectType.All)
            {
                var sql = "DELETE FROM T_WF_USERSELECTRECORD WHERE FCreatorId = @FCreatorId";
                List<SqlParam> pars = new List<SqlParam>()
                {
                    new SqlParam("@FCreatorId",KDDbType.Int64,View.Context.UserId),
                };
                DBServiceHelper.Execute(View.Context, sql, pars);
            }
            else
            {
                var sql = "DELETE FROM T_WF_USERSELECTRECORD WHERE FCreatorId = @FCreatorId and FSelectType = @FSelectType";
                List<SqlParam> pars = new List<SqlParam>()
                {
                    new SqlParam("@FCreatorId",KDDbType.Int64,View.Context.UserId),
                    new SqlParam("@FSelectType",KDDbType.Int32,(int)selectType),
                };
                DBServiceHelper.Execute(View.Context, sql, pars);
            }
            // The loaded records are read again, so a later pick of a cleared user is saved as a new
            // record rather than as an update of a deleted one.
            _userSelectArray = GetUserSelectArray(_objectTypeId, (int)_selectType, View.Context.UserId);
        }

        protected virtual MobSelectContactHelper GetMobSelectContactHelper()
        {
            _selectContactHelper = new MobSelectContactHelper(View);

            return _selectContactHelper;
        }

        protected virtual void GetIsMultiSelect()
        {
            if (View.OpenParameter.GetCustomParameter("IsMultiSelect") != null)
            {
                // Parses the parameter's text; an unparseable value leaves the flag false, and a
                // missing parameter keeps the default false.
                bool.TryParse(View.OpenParameter.GetCustomParameter("IsMultiSelect").ToString(), out _isMultiSelect);
            }
        }

        protected virtual void InitUserSelectRecord()
        {
            // The object type comes from the workflow assignment when AssignId is given; it
            // narrows the history in by-bill mode.
            if (!ObjectUtils.IsNullOrEmpty(View.OpenParameter.GetCustomParameter("AssignId")))
            {
                string assignId = View.OpenParameter.GetCustomParameter("AssignId").ToString();
                _objectTypeId = BOSWorkflowServiceHelper.GetObjectTypeIdByAssignId(View.Context, assignId);
            }

            if (!ObjectUtils.IsNullOrEmpty(View.OpenParameter.GetCustomParameter("UserSelectType")))
            {
                // Without a UserSelectType parameter, _selectType keeps the enum's default value.
                _selectType = (UserSelectType)Enum.Parse(typeof(UserSelectType), View.OpenParameter.GetCustomParameter("UserSelectType").ToString());
            }

            // The array is kept in _userSelectArray because Submit later uses it to decide between
            // updating and inserting records.
            _userSelectArray = GetUserSelectArray(_objectTypeId, (int)_selectType, View.Context.UserId);
            if (_userSelectArray != null && _userSelectArray.Length > 0)
            {
                List<string> userIds = new List<string>();
                // In by-bill mode the rows are already limited to this object type and sorted by
                // GetUserSelectArray, so the first 20 are taken as they stand.
                if (WfUserSettingModel.IsUserHistoryByBill)
                {
                    userIds = _userSelectArray.Take(_selectCount).Select(x => x["FUserId"].ToString()).ToList();
                }
                else
                {
                    // Otherwise one user's rows are merged and their counts summed. For example,
                    // user 5 with counts 3 and 4 totals 7 and ranks above user 9 with a single 6.
                    var userSelect = _userSelectArray.GroupBy(x => Convert.ToString(x["FUserId"]))
                        .Select(g => new
                        {
                            FUserId = g.Key,
                            FSelectRowCount = g.Count(),
                            FSelectCount = g.Sum(c => Convert.ToInt32(c["FSelectCount"]))
                        }).OrderByDescending(t => t.FSelectCount).ToArray();
                    userIds = userSelect.Take(_selectCount).Select(x => x.FUserId).ToList();
                }
                // The same user can appear in more than one row, so duplicates are removed before
                // the history list is loaded.
                userIds = userIds.Distinct().ToList();
                SearchUserHistory(userIds, 0, _selectCount);
            }
        }

        protected virtual void IsIncludeSelf()
        {
            // 如果外部调用未传递 IncludeSelf 参数,则默认包含自己以保持兼容
            var includeSelfParam = View.OpenParameter.GetCustomParameter("IncludeSelf");
            // Only a missing parameter or a boxed bool true includes the current user; false, or a
            // string such as "true", excludes them.
            IncludeSelf = includeSelfParam == null || true.Equals(includeSelfParam);
        }

        protected virtual void GetExcludeUsers()
        {
            if (View.OpenParameter.GetCustomParameter("ExcludeUsers") != null)
            {
                // The "as" cast yields null when the parameter is not a List<string>.
                _excludeUsers = View.OpenParameter.GetCustomParameter("ExcludeUsers") as List<string>;
            }
        }

        /// <summary>
        /// 页面加载成功后的行为
        /// </summary>
        protected virtual void OnLoadedPageAction()
        {
            // Each page load clears the search box and refreshes the selected-user label before
            // the helper runs its own loaded-page handling.
            Model.SetValue("FSEARCHTEXT", string.Empty);
            View.UpdateView("FSEARCHTEXT");
            UpdateSelectedUserInfoInPage();
            _selectContactHelper.OnLoadedPage();
        }

        /// <summary>
        /// 查看已选用户
        /// </summary>
        protected virtual void ShowSelectedUserForm()
        {
            var sumMsg = _selectContactHelper.GetSelectedUserMsg();
            _selectContactHelper.ShowSelectedUserForm(sumMsg, res =>
            {
                UpdateSelectedUserInfoInPage();
                if (!(res.ReturnData is JSONObject json))
                {
                    return;
                }

                // needRefresh with isSelectedForm hides the results and leaves search mode;
                // needRefresh alone reloads the first search page for the stored key.
                if (json.TryGetValue("needRefresh", false, out bool needRefresh))
                {
                    if (needRefresh)
                    {
                        json.TryGetValue("isSelectedForm", false, out bool isSelectedForm);
                        if (isSelectedForm)
                        {
                            ShowSearchUser(false);
                            _isSearch = false;
                        }
                        else
                        {
                            SearchUser(_searchKey, 0, 10);
                        }
                    }
                }
                // The child form can request a submit, which returns the selection to the parent
                // and closes this form.
                if (json.TryGetValue("isSubmit", false, out bool isSubmit))
                {
                    if (isSubmit)
                    {
                        Submit();
                    }
                }
            });
        }

        protected virtual void ShowSearchUser(bool isShow)
        {
            View.GetControl(FSEARCHRESULTFLOWLAYOUT).Visible = isShow;
            View.UpdateView(FSEARCHRESULTFLOWLAYOUT);
        }

        protected virtual void ShowOrgStructureForm()
        {
            _selectContactHelper.ShowOrgStructureForm(res =>
            {
                UpdateSelectedUserInfoInPage();
                if (!(res.ReturnData is JSONObject json))
                {
                    return;
                }

                if (json.TryGetValue("needRefresh", false, out bool needRefresh))
                {
                    // Here the results are refreshed only while a search list is showing, so the
                    // history view is left as it is.
                    if (needRefresh && _isSearch)
                    {
                        SearchUser(_searchKey, 0, 10);
                    }
                }
                if (json.TryGetValue("isSubmit", false, out bool isSubmit))
                {
                    if (isSubmit)
                    {
                        Submit();
                    }
                }
            }, _isMultiSelect, _excludeUsers, IncludeSelf);
        }

        protected virtual void ChangeSelectUser(string userId, bool isSelected)
        {
            _selectContactHelper.ChangeSelectUser(userId, isSelected);
            UpdateSelectedUserInfoInPage();
            // In single-select mode any change, whether a pick or a removal, submits and closes at
            // once.
            if (!_isMultiSelect)
            {
                Submit();
            }
        }

        protected virtual void ClearSelectUser()
        {
            _selectContactHelper.ClearSelectUser();
            UpdateSelectedUserInfoInPage();
        }

        protected virtual void UpdateSelectedUserInfoInPage()
        {
            _selectContactHelper.UpdateSelectedUserInfoInPage("FSELECTEDUSERLABLE", "");
        }

        /// <summary>
        /// 加载页面模板
        /// </summary>
        protected virtual void LoadHtmlTemplate()
        {
            //加载选择框
            _selectContactHelper.LoadHtmlTemplate();

            //初始化选择框
            JSONObject configInfo = new JSONObject
            {
                ["useLoadedAction"] = true,
                ["language"] = _selectContactHelper.GetLanguageJson()
            };
            _selectContactHelper.InitPage(configInfo);

            //绑定搜索事件触发
            _selectContactHelper.BindSearchInPage("FSEARCHFLOWLAYOUT");

            //绑定显示已选择人数事件
            _selectContactHelper.BindSelectedUserCountActionInPage("FSELECTEDUSERLABLE");

            //绑定组织架构选人
            _selectContactHelper.BindSelectUserByOrgStructureInPage("FORGFLOWLAYOUT");

            // The results stay hidden until a search or the history list fills them.
            ShowSearchUser(false);
        }

        protected virtual void SearchUser(string searchKey, int pageIndex = 0, int limit = 10)
        {
            // Entering search mode first means OnClose will hide the search view before it closes
            // the form.
            _isSearch = true;
            ShowSearchUser(true);
            var list = _selectContactHelper.SearchContacts(Context, searchKey, pageIndex, limit,includeSelf:IncludeSelf);
            if (!ListUtils.IsEmpty(list) && !ListUtils.IsEmpty(_excludeUsers))
            {
                // Entries with an empty id are kept; only ids listed in _excludeUsers are dropped
                // from the list.
                list.RemoveAll(user => !StringUtils.IsEmpty(((JSONObject)user).GetString("id")) && _excludeUsers.Contains(((JSONObject)user).GetString("id")));
            }
            JSONObject jsonData = new JSONObject
            {
                ["showCheckeBtn"] = true,
                ["isClickAction"] = true,
                ["isHistory"] = false,
                ["type"] = "search",
                ["page"] = pageIndex,
                ["size"] = limit,
                ["list"] = list,
                ["isMultiSelect"] = _isMultiSelect,
                ["selectedUser"] = _selectContactHelper.SelectedUserDict
            };
            _selectContactHelper.LoadSelectUserListInPage("FSEARCHRESULTFLOWLAYOUT", jsonData);
        }
        protected virtual void SearchUserHistory(List<string> userIds, int pageIndex = 0, int limit = 10)
        {
            ShowSearchUser(true);
            // All history ids are joined into one key with the "@UserSelectRecord" suffix and
            // passed to the helper's search instead of text. For example, ids 7 and 3 give
            // "7,3@UserSelectRecord".
            var historyKey = string.Join(",", userIds) + "@UserSelectRecord";
            var allhisList = _selectContactHelper.SearchContacts(Context, historyKey, pageIndex, limit, includeSelf: IncludeSelf);

            var selectList = new JSONArray();
            // Results are reordered to follow the ranking in userIds, and ids the search did not
            // return are dropped. For example, a result of 3 then 7 for the ranking 7, 3 is shown
            // as 7, 3.
            foreach (var id in userIds)
            {
                var hisInfo = allhisList.Where(x => StringUtils.EqualsIgnoreCase(((JSONObject)x)["id"].ToString(), id))
                    .FirstOrDefault();
                if (hisInfo != null)
                {
                    selectList.Add((JSONObject)hisInfo);
                }
            }
            if (!ListUtils.IsEmpty(selectList) && !ListUtils.IsEmpty(_excludeUsers))
            {
                selectList.RemoveAll(user => !StringUtils.IsEmpty(((JSONObject)user).GetString("id")) && _excludeUsers.Contains(((JSONObject)user).GetString("id")));
            }
            // Same payload as SearchUser, except it is flagged as history and carries the current
            // select type.
            JSONObject jsonData = new JSONObject
            {
                ["showCheckeBtn"] = true,
                ["isClickAction"] = true,
                ["isHistory"] = true,
                ["selectType"] = (int)_selectType,
                ["type"] = "search",
                ["page"] = pageIndex,
                ["size"] = limit,
                ["list"] = selectList,
                ["isMultiSelect"] = _isMultiSelect,
                ["selectedUser"] = _selectContactHelper.SelectedUserDict
            };
            _selectContactHelper.LoadSelectUserListInPage("FSEARCHRESULTFLOWLAYOUT", jsonData);
        }
        protected virtual void OnClose()
        {
            // While searching, the first close only hides the search view; a second close closes
            // the form.
            if (_isSearch)
            {
                _selectContactHelper.HideSearchUserInPage("FSEARCHFLOWLAYOUT");
                _isSearch = false;
                return;
            }
            View.Close();
        }

        /// <summary>
        /// 提交
        /// </summary>
        protected virtual void Submit()
        {
            // Without a parent view, nothing is returned and no history is saved, but the form
            // still closes.
            if (View.ParentFormView != null)
            {
                JSONObject jsonObj = new JSONObject();

                var list = _selectContactHelper.SelectedUserDict.Values.ToList();
                jsonObj["selectedList"] = list;

                // History is written before returning, so it is saved even though the form closes
                // right after.
                DoUserSelectRecord(list, _objectTypeId, (int)_selectType, View.Context.UserId);

                View.ReturnToParentWindow(jsonObj);
            }
            View.Close();
        }

        /// <summary>
        /// 用户选择人历史记录保存
        /// </summary>
        /// <param name="list"></param>
        /// <param name="objectTypeId"></param>
        /// <param name="selectType"></param>
        /// <param name="userid"></param>
        protected virtual void DoUserSelectRecord(List<JSONObject> list, string objectTypeId, int selectType, long userid)
        {
            if (ListUtils.IsEmpty(list))
            {
                return;
            }

            List<DynamicObject> saveList = new List<DynamicObject>();
            FormMetadata formMetadata = (FormMetadata)MetaDataServiceHelper.Load(Context, "WF_UserSelectRecord", true);
            DynamicObjectType dynamicObjectType = formMetadata.BusinessInfo.GetDynamicObjectType();

            foreach (var info in list)
            {
                // An existing record is matched by user id, ignoring case; its count goes up by
                // one and its modify date takes the local clock, while new rows use the server
                // time.
                var userSelectObj = _userSelectArray.Where(x => StringUtils.EqualsIgnoreCase(x["FUserId"].ToString(), Convert.ToString(info["id"]))).FirstOrDefault();
                if (userSelectObj != null)
                {
                    userSelectObj["FSelectCount"] = Convert.ToInt32(userSelectObj["FSelectCount"]) + 1;
                    userSelectObj["FModifyDate"] = DateTime.Now;
                    saveList.Add(userSelectObj);
                }
                else
                {
                    DynamicObject item = new DynamicObject(dynamicObjectType);
                    // Property index 0, the key, gets a new GUID string; the count starts at 1 and
                    // the modify date equals the create date.
                    item[0] = Guid.NewGuid().ToString();
                    item["FUserId"] = Convert.ToInt32(info["id"]);
                    item["FObjectTypeId"] = objectTypeId;
                    // The select type is stored as text, matching the quoted comparison in
                    // GetUserSelectArray's filter.
                    item["FSelectType"] = selectType.ToString();
                    item["FSelectCount"] = 1;
                    item["FCreatorId_Id"] = Convert.ToInt32(Context.UserId);
                    item["FCreateDate"] = TimeServiceHelper.GetSystemDateTime(Context);
                    item["FModifyDate"] = item["FCreateDate"];

                    saveList.Add(item);
                }
            }
            if (!ListUtils.IsEmpty(saveList))
            {
                // Inserts and updates are saved in one call, and nothing is saved when no row was
                // built.
                BusinessDataServiceHelper.Save(Context, saveList.ToArray());
            }
        }

        /// <summary>
        /// 动态对象方式获取用户历史记录
        /// </summary>
        /// <param name="objectTypeId"></param>
        /// <param name="selectType"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        protected virtual DynamicObject[] GetUserSelectArray(string objectTypeId, int selectType, long userid)
        {
            // The select type is compared as quoted text and the creator as a number. The object
            // type is added only in by-bill mode with a non-empty id, and single quotes in it are
            // doubled.
            var filter = $"FSelectType = '{selectType.ToString()}' and FCreatorId = {userid.ToString()}";
            if (!StringUtils.IsEmpty(objectTypeId) && WfUserSettingModel.IsUserHistoryByBill)
            {
                filter += $" and FObjectTypeId = '{objectTypeId.Replace("'", "''")}'";
            }
            var oqlFilter = OQLFilter.CreateHeadEntityFilter(filter);
            var userArray = BusinessDataServiceHelper.Load(Context, "WF_UserSelectRecord", null, oqlFilter);
            if (userArray != null && userArray.Length > 0)
            {
                // Sorted by count descending, then by latest modification. For example, of two
                // rows with count 3, the one modified later comes first.
                userArray = userArray.OrderByDescending(x => Convert.ToInt32(x["FSelectCount"])).ThenByDescending(x => Convert.ToDateTime(x["FModifyDate"])).ToArray();
            }
            return userArray;
        }

        /// <summary>
        /// 框架方式获取用户历史记录
        /// </summary>
        /// <param name="objectTypeId"></param>
        /// <param name="selectType"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        protected virtual DynamicObjectCollection GetUserSelectRecord(string objectTypeId, int selectType, long userid)
        {
            // Builds the same filter through the query builder, but the object type applies
            // whenever it is non-empty, whatever IsUserHistoryByBill says. The sorting is done by
            // the query, and plain rows are returned rather than full entities.
            QueryBuilderParemeter paremeter = new QueryBuilderParemeter()
            {
                FormId = "WF_UserSelectRecord"
            };
            paremeter.SelectItems.Add(new SelectorItemInfo("FId"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FUserId"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FObjectTypeId"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FSelectType"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FSelectCount"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FCreatorId"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FCreateDate"));
            paremeter.SelectItems.Add(new SelectorItemInfo("FModifyDate"));

            var filter = $"FSelectType = '{selectType.ToString()}' and FCreatorId = {userid.ToString()}";
            if (!StringUtils.IsEmpty(objectTypeId))
            {
                filter += $" and FObjectTypeId = '{objectTypeId.Replace("'", "''")}'";
            }
            paremeter.FilterClauseWihtKey = filter;
            paremeter.OrderByClauseWihtKey = " FSelectCount desc, FModifyDate desc";

            var result = QueryServiceHelper.GetDynamicObjectCollection(Context, paremeter);
            return result;
        }
    }
}
