/*
 * Drives a mobile contact picker by loading users, organisations and departments through
 * MobileServiceHelper and turning each row into a JSONObject for the client page. Every user built
 * by a search or an organisation/department load is cached in _searchedUserDict, and head photos
 * are cached in _userPhotos so each user is fetched at most once after a successful lookup. A
 * batch must be converted by GetContacts before the Bind methods run, because they only update
 * users already in that cache; ChangeSelectUser likewise only selects cached users. The selection
 * lives in _selectedUserDict, which is handed by reference to the child forms and may be replaced
 * by their close callbacks. The page methods call functions of MOB_SelectContactTpl on the client,
 * passing kdid to say which picker instance they address.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper.YunZhiJia;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 联系人选择帮助类
    /// </summary>
    public class MobSelectContactHelper
    {
        /// <summary>
        /// Supplies the Context used by IsXt and by the lazy organisation load, and receives every
        /// client call. Only IsXt and UpdateSelectedUserInfoInPage check it for null; the other
        /// page methods expect a view.
        /// </summary>
        private readonly IMobileView _view;

        /// <summary>
        /// Photo cache keyed by numeric user id. A value is either the photo returned by the image
        /// service or an empty string recorded after a failed lookup, so a user without a photo is
        /// not requested again.
        /// </summary>
        private readonly Dictionary<int, object> _userPhotos = new Dictionary<int, object>();
        /// <summary>
        /// Holds every user JSON built by any load, keyed by the trimmed id string. Nothing in this
        /// class clears it, so it grows across searches and pages; a later load of the same id
        /// replaces the entry with a fresh object.
        /// </summary>
        private readonly Dictionary<string, JSONObject> _searchedUserDict = new Dictionary<string, JSONObject>();
        /// <summary>
        /// Not readonly because the ShowForm callbacks may swap it for the dictionary the child
        /// form returns; a caller that kept the SelectedUserDict reference then holds the old
        /// dictionary.
        /// </summary>
        private Dictionary<string, JSONObject> _selectedUserDict;
        public Dictionary<string, JSONObject> SelectedUserDict => this._selectedUserDict;
        /// <summary>
        /// Filled once by CheckOrganizationList on the first read of OrganizationList or
        /// OrganizationDict.
        /// </summary>
        private IList<JSONObject> _organizationList;

        /// <summary>
        /// 有部门的组织结构
        /// </summary>
        public IList<JSONObject> OrganizationList { get { CheckOrganizationList(); return this._organizationList; } }

        /// <summary>
        /// 有部门的组织字典
        /// </summary>
        public Dictionary<string, JSONObject> OrganizationDict
        {
            get
            {
                // The lazy load fills _organizationDict as a side effect, so the dictionary is
                // empty until this runs.
                CheckOrganizationList();
                return this._organizationDict;
            }
        }

        /// <summary>
        /// 部门字典
        /// </summary>
        public Dictionary<string, JSONObject> DepartmentDict => this._departmentDict;

        /// <summary>
        /// 有部门的组织数量（可选数量）
        /// </summary>
        public int OrganizationCount
        {
            get
            {
                // Reading OrganizationList here can trigger the service call for organisations.
                var count = this.OrganizationList != null ? this.OrganizationList.Count : 0;
                return count;
            }
        }

        /// <summary>
        /// 当前用户是否小特（主要考虑小特的人员比较少，因此不走搜索查询而是一次加载完）
        /// </summary>
        public bool IsXt => (this._view != null && this._view.Context != null && this._view.Context.EntryRole != null && this._view.Context.EntryRole.EqualsIgnoreCase("XT"));

        /// <summary>
        /// Both dictionaries are filled by GetOrganizationsThatExistDepartments and
        /// GetDepartmentsByOrgId; entries are overwritten by id and never removed here.
        /// </summary>
        private readonly Dictionary<string, JSONObject> _organizationDict = new Dictionary<string, JSONObject>();
        private readonly Dictionary<string, JSONObject> _departmentDict = new Dictionary<string, JSONObject>();

        /// <summary>
        /// 显示最大多少选择人员
        /// </summary>
        public int MaxTitleShowCount = 99;

        /// <summary>
        /// Used by GetSelectedUserMsg, whose {0} receives the count string, for example "5" or
        /// "99+".
        /// </summary>
        public string SelectedUserCountMsgFormat = ResManager.LoadKDString("已选{0}人", "00215424000004963"); //已选{0}人";
        /// <summary>
        /// Placeholder put into post and deptName by GetContacts; BindContactRelatedInfo treats a
        /// post equal to it like a blank post.
        /// </summary>
        public string NoSetMsg = ResManager.LoadKDString("未设置", "00215424000004964"); //"未设置";

        public MobSelectContactHelper(IMobileView view, Dictionary<string, JSONObject> selectedUserDict = null)
        {
            // A null argument gets a new dictionary; a given one is kept by reference, so the
            // caller sees selection changes until a form callback replaces the field.
            this._selectedUserDict = selectedUserDict ?? new Dictionary<string, JSONObject>();
            this._view = view;
        }

        /// <summary>
        /// 获取清除历史记录的json
        /// </summary>
        /// <param name="selectType">选择人员类型</param>
        /// <returns></returns>
        public JSONObject GetClearHistoryJson(EnumStatus.UserSelectType selectType)
        {
            var menus = new List<JSONObject>();
            var data = new JSONObject();
            data.Put("imgurl", "wf_submitsuccess.png");
            data.Put("title", ResManager.LoadKDString("请选择需要清除的记录", "00215424030049011"));
            data.Put("menus", menus);
            data.Put("action", "clearHistory");
            // The first menu is for the given type and the second is always All, so passing All
            // yields two identical All entries.
            menus.Add(CreateMenuJson(selectType));
            menus.Add(CreateMenuJson(EnumStatus.UserSelectType.All));
            return data;
        }

        /// <summary>
        /// The key is the enum name and the description is a localized sentence built around a
        /// localized caption; enum values without a case get the default caption.
        /// </summary>
        private JSONObject CreateMenuJson(EnumStatus.UserSelectType selectType)
        {
            string menuCaption = string.Empty;
            switch (selectType)
            {
                case EnumStatus.UserSelectType.All:
                    menuCaption = ResManager.LoadKDString("所有", "00215424030049012");
                    break;
                case EnumStatus.UserSelectType.Sign:
                    menuCaption = ResManager.LoadKDString("加签", "00215424030049013");
                    break;
                case EnumStatus.UserSelectType.Approval:
                    menuCaption = ResManager.LoadKDString("审批", "00215424030049014");
                    break;
                case EnumStatus.UserSelectType.Forward:
                    menuCaption = ResManager.LoadKDString("转发", "00215424030049015");
                    break;
                case EnumStatus.UserSelectType.Notification:
                    menuCaption = ResManager.LoadKDString("传阅", "00215424030049016");
                    break;
                default:
                    menuCaption = ResManager.LoadKDString("默认", "00215424030049017");
                    break;
            }

            return new JSONObject
            {
                 {"key",selectType.ToString() },
                 {"desc",string.Format(ResManager.LoadKDString("当前用户{0}操作的常用记录", "00215424030049018"), menuCaption)}
            };
        }

        /// <summary>
        /// 过滤联系人
        /// </summary>
        /// <param name="searchKey">搜索关键词</param>
        /// <param name="pageIndex">pageIndex从0开始</param>
        /// <param name="limit">每页加载的条数</param>
        /// <returns></returns>
        public JSONArray SearchContacts(Context context, string searchKey, int pageIndex = 0, int limit = 10, int defaultLcid = 2052, bool includeSelf = false)
        {
            // A null context yields null instead of an empty array.
            if (context == null)
                return null;

            // Paging is done by the service through pageIndex and limit; the rows are then
            // converted and added to the shared user cache.
            var contacts = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.SearchContacts(context, searchKey, pageIndex, limit, defaultLcid, includeSelf);
            return GetContactUserList(context, contacts);
        }

        /// <summary>
        /// Converts the batch, fetching photos for users not yet cached, then attaches post,
        /// department and employee name for the ids of this batch.
        /// </summary>
        private JSONArray GetContactUserList(Context context, DynamicObject[] contacts)
        {
            IList<string> userIds;
            var arry = GetContacts(context, contacts, this._searchedUserDict, this._userPhotos, out userIds, this.IsXt);
            BindSelectContactRelatedInfo(context, userIds, this._searchedUserDict);
            return arry;
        }

        /// <summary>
        /// 根据部门过滤联系人
        /// </summary>
        /// <param name="searchKey">搜索关键词</param>
        /// <param name="pageIndex">pageIndex从0开始</param>
        /// <param name="limit">每页加载的条数</param>
        /// <param name="orgId"></param>
        /// <param name="deptId"></param>
        /// <returns></returns>
        public JSONArray SearchContactsByDept(Context context, string searchKey, int pageIndex = 0, int limit = 10, int defaultLcid = 2052, bool includeSelf = false, int orgId = 0, int deptId = 0)
        {
            if (context == null)
                return null;

            var contacts = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.SearchContactsByDept(context, searchKey, pageIndex, limit, defaultLcid, includeSelf, orgId, deptId);
            return GetContactUserList(context, contacts);
        }

        /// <summary>
        /// 绑定读取相关信息-岗位，部门等
        /// </summary>
        /// <param name="context"></param>
        /// <param name="userIds"></param>
        /// <param name="searchedUserDict"></param>
        public void BindSelectContactRelatedInfo(Context context, IList<string> userIds, Dictionary<string, JSONObject> searchedUserDict)
        {
            // 由于此方法和上面的方法是搜索后结果时每次仍然会调用的，所以需要处理是否为第一次加载员工数据的情况
            if (context == null || searchedUserDict.Count <= 0)
                return;

            // Related rows are matched against the whole cache, not just this batch. The guard
            // above checks the cache size rather than userIds, so after any earlier load the
            // service is still called when this batch is empty.
            DynamicObjectCollection userRelatedInfos = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.GetSelectContactRelatedInfo(context, userIds);
            BindContactRelatedInfo(userRelatedInfos, searchedUserDict);
        }

        /// <summary>
        /// 读取指定部门下的联系人，包含下级
        /// </summary>
        /// <param name="context"></param>
        /// <param name="orgId"></param>
        /// <param name="deptId"></param>
        /// <returns></returns>
        public JSONArray GetContactsByOrgDept(Context context, int orgId, int deptId)
        {
            // Keeps the current user in the result.
            return GetContactsByOrgDept(context, orgId, deptId, true);
        }

        /// <summary>
        /// 读取联系人
        /// </summary>
        /// <param name="context"></param>
        /// <param name="orgId"></param>
        /// <param name="deptId"></param>
        /// <param name="includeSelf"></param>
        /// <returns></returns>
        public JSONArray GetContactsByOrgDept(Context context, int orgId, int deptId, bool includeSelf)
        {
            if (context == null)
                return null;

            // Unlike the search methods, this returns every user of the organisation/department at
            // once, with no paging parameters.
            var userObjs = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.GetContactsByOrgDept(context, orgId, deptId, includeSelf);
            IList<string> userIds;
            var arry = GetContacts(context, userObjs, this._searchedUserDict, this._userPhotos, out userIds, this.IsXt);
            // Related info is read with the organisation and department filter, so the post and
            // department shown are those within that organisation.
            BindSelectContactRelatedInfoByOrgDept(context, userIds, orgId, deptId, this._searchedUserDict);
            return arry;
        }

        /// <summary>
        /// 根据部门绑定基础信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="userIds"></param>
        /// <param name="searchedUserDict"></param>
        public void BindSelectContactRelatedInfoByOrgDept(Context context, IList<string> userIds, int orgId, int deptId, Dictionary<string, JSONObject> searchedUserDict)
        {
            // 由于此方法和上面的方法是搜索后结果时每次仍然会调用的，所以需要处理是否为第一次加载员工数据的情况
            if (context == null || searchedUserDict.Count <= 0)
                return;

            // Same as BindSelectContactRelatedInfo, but the service is also given orgId and
            // deptId.
            DynamicObjectCollection userRelatedInfos = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.GetSelectContactRelatedInfoByOrdDept(context, userIds, orgId, deptId);
            BindContactRelatedInfo(userRelatedInfos, searchedUserDict);
        }

        /// <summary>
        /// 绑定人员岗位部门等其它信息
        /// userRelatedInfos 可能包含重复的用户相关信息，返回的岗位和部门需要进行组装
        /// </summary>
        /// <param name="userRelatedInfos"></param>
        public void BindContactRelatedInfo(DynamicObjectCollection userRelatedInfos, Dictionary<string, JSONObject> searchedUserDict)
        {
            // Several rows may describe the same user. Posts are joined: a user starting with the
            // placeholder, then rows with posts "A" and "B", ends with "A , B". Department and
            // employee name are overwritten, so the last row that carries them wins.
            if (userRelatedInfos == null || userRelatedInfos.Count < 1)
                return;

            foreach (DynamicObject userRelatedInfo in userRelatedInfos)
            {
                // Rows without a user id, or for users that were not converted into the cache, are
                // skipped.
                string userId = userRelatedInfo.Contains("FUSERID") ? Convert.ToString(userRelatedInfo["FUSERID"]) : string.Empty;
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userId) || !searchedUserDict.TryGetValue(userId, out var userJson))
                    continue;

                /* 岗位的话需要进行处理 未设置不过滤 */
                userJson.TryGetValue("post", string.Empty, out string jsonPostName);
                jsonPostName = jsonPostName.Trim();

                // 组织结构使用
                userJson.TryGetValue("deptName", string.Empty, out string jsonDeptName);
                jsonDeptName = jsonDeptName.Trim();

                if (userRelatedInfo.Contains("FPOSTNAME") && userRelatedInfo["FPOSTNAME"] != null)
                {
                    string postName = Convert.ToString(userRelatedInfo["FPOSTNAME"]).Trim();
                    // A blank or placeholder post is replaced rather than appended to, so the
                    // placeholder never appears in a joined list.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(jsonPostName) || jsonPostName.Equals(NoSetMsg))
                        jsonPostName = postName;
                    else
                        jsonPostName = jsonPostName + " , " + postName;
                }
                userJson["post"] = jsonPostName;

                // A row without a non-null department keeps the value already on the JSON, which
                // is the placeholder or an earlier row's department.
                userJson["deptName"] = userRelatedInfo.Contains("FDEPTNAME") && userRelatedInfo["FDEPTNAME"] != null ? Convert.ToString(userRelatedInfo["FDEPTNAME"]).Trim() : jsonDeptName;

                string empName = string.Empty;
                userJson.TryGetValue("empName", string.Empty, out empName);
                // Only the presence of the column is checked here, so a row that has it always
                // overwrites empName; the key is added to the JSON even when it was not there
                // before.
                userJson["empName"] = userRelatedInfo.Contains("FEMPNAME") ? (Convert.ToString(userRelatedInfo["FEMPNAME"]).Trim()) : empName;
            }
        }

        /// <summary>
        /// 联系人转化为json数组,同时返回userId数组
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dataObj"></param>
        /// <param name="userDict"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public JSONArray GetContacts(Context context, DynamicObject[] dataObj, Dictionary<string, JSONObject> userDict, Dictionary<int, object> userPhotos, out IList<string> userIds, bool isXt)
        {
            // Each object with a non-null Id becomes a JSON with id, account, name and placeholder
            // post and department. The id string is trimmed and parsed for the photo cache; a
            // failed parse leaves 0, so every non-numeric id shares photo key 0.
            var noPhotoUserIds = new List<int>();
            var arry = new JSONArray();
            userIds = new List<string>();
            if (dataObj == null || dataObj.Length <= 0)
                return arry;

            foreach (DynamicObject obj in dataObj)
            {
                // Objects without an Id are left out of the array, the cache and userIds.
                if (!(obj.Contains("Id") && obj["Id"] != null))
                    continue;

                var userId = Convert.ToString(obj["Id"]).Trim();
                int.TryParse(userId, out var userIdValue);
                var userJson = new JSONObject
                {
                    {"id", userId },
                    { "account", (obj.Contains("UserAccount") && obj["UserAccount"] != null) ? Convert.ToString(obj["UserAccount"]).Trim() : string.Empty},
                    { "name", (obj.Contains("Name") && obj["Name"] != null) ? Convert.ToString(obj["Name"]).Trim() : string.Empty},
                    { "post", NoSetMsg },
                    { "deptName", NoSetMsg }
                };
                arry.Add(userJson);
                // Replaces any earlier JSON for the same id; the array still gets one entry per
                // input object, even for repeated ids.
                userDict[userId] = userJson;
                // Users with a cached photo entry get it at once; the rest are collected and
                // fetched below in one batch call.
                if (!userPhotos.ContainsKey(userIdValue))
                    noPhotoUserIds.Add(userIdValue);
                else
                {
                    SetUserPhoto(userJson, userPhotos, userIdValue);
                }

                userIds.Add(userId);
            }
            GetPersonImgsByUserIds(context, noPhotoUserIds, userDict, userPhotos, isXt);
            return arry;
        }

        /// <summary>
        /// Fetches head images for the given ids in one call and records an entry for each id, the
        /// photo or an empty string on a miss. If the call throws, the error is logged and
        /// swallowed, and ids not yet recorded stay uncached, so they are requested again on the
        /// next load.
        /// </summary>
        public static void GetPersonImgsByUserIds(Context context, List<int> userIds, Dictionary<string, JSONObject> userDict, Dictionary<int, object> userPhotos, bool isXt)
        {
            if (userIds == null || userIds.Count <= 0)
                return;
            try
            {
                var headImageDictionary = YunZhiJiaAccessServiceHelper.GetPersonImgsByUserIds(context, userIds, null);
                foreach (var userId in userIds)
                {
                    // With no dictionary from the service, every id is recorded as having no
                    // photo.
                    if (headImageDictionary == null)// 如果云智家走不通则返回空
                    {
                        userPhotos[userId] = string.Empty;
                        continue;
                    }
                    var userIdString = userId.ToString();
                    JSONObject userJson;
                    object photo;
                    // A user missing from userDict, or with no photo in the response, is recorded
                    // as empty so it is not asked again.
                    if (!userDict.TryGetValue(userIdString, out userJson) || userJson == null ||
                        !headImageDictionary.TryGetValue(userIdString, out photo) || photo == null)
                    {
                        userPhotos[userId] = string.Empty;
                        continue;
                    }

                    userPhotos[userId] = photo;
                    // Only a real photo is written here; misses leave the JSON without a photo
                    // key.
                    SetUserPhoto(userJson, userPhotos, userId);
                }
            }
            catch (Exception ex)
            {
                LoggerWithContext.Error(context, "Mobile BOS", ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies whatever is cached, so a user recorded as a miss gets an empty photo value when
        /// loaded again from the cache.
        /// </summary>
        private static void SetUserPhoto(JSONObject userJson, IDictionary<int, object> userPhotos, int userId)
        {
            if (userPhotos != null && (userPhotos.TryGetValue(userId, out var photo)))
                userJson["photo"] = userPhotos[userId];
        }

        /// <summary>
        /// 选择、取消选择用户
        /// </summary>
        /// <param name="userId"></param>
        public void ChangeSelectUser(string userId, bool isSelected)
        {
            // Selecting stores the same JSON object that is in the search cache; a user never
            // loaded by a search or org/dept load cannot be selected. Deselecting an id that is
            // not selected does nothing.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(userId))
                return;

            JSONObject userJson;
            if (isSelected)
            {
                if (!this._searchedUserDict.TryGetValue(userId, out userJson) || userJson == null)
                    return;
                this._selectedUserDict[userId] = userJson;
                return;
            }
            if (this._selectedUserDict.TryGetValue(userId, out userJson))
            {
                this._selectedUserDict.Remove(userId);
            }
        }

        /// <summary>
        /// 移除所有已选人员
        /// </summary>
        public void ClearSelectUser()
        {
            // Clears the dictionary in place, so any form or caller sharing the reference sees it
            // empty too.
            this._selectedUserDict.Clear();
        }

        /// <summary>
        /// 删除指定人员
        /// </summary>
        /// <param name="userId"></param>
        public void DeleteSelectUser(string userId)
        {
            // A missing id is ignored; a null id makes Dictionary.Remove throw.
            this._selectedUserDict.Remove(userId);
        }

        /// <summary>
        /// 获取存在部门的组织结构选项
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public IList<JSONObject> GetOrganizationsThatExistDepartments(Context context)
        {
            // Organisations are stored in _organizationDict by id as a side effect; rows with a
            // blank id stay in the returned list but are not added to the dictionary.
            var dyOrgs = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.GetOrganizationsThatExistDepartments(context);
            var lstJsonOrgs = dyOrgs == null ? new List<JSONObject>() : dyOrgs.Select(dyOrg =>
            {
                    JSONObject jsonOrg = new JSONObject();
                string orgId = SetJsonStrValue(dyOrg, "FORGID", jsonOrg, "id");
                SetJsonStrValue(dyOrg, "FNAME", jsonOrg, "name");
                SetJsonStrValue(dyOrg, "FNUMBER", jsonOrg, "number");

                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(orgId))
                    this._organizationDict[orgId] = jsonOrg;
                    // A null service result yields an empty list, which CheckOrganizationList also
                    // treats as loaded.
                    return jsonOrg;
                }).ToList();
            return lstJsonOrgs;
        }

        /// <summary>
        /// 获取指定组织的部门
        /// </summary>
        /// <param name="context"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public IList<JSONObject> GetDepartmentsByOrgId(Context context, int orgId, int parentId)
        {
            var dyDeps = Kingdee.BOS.Mobile.ServiceHelper.MobileServiceHelper.GetDepartmentsByOrgId(context, orgId, parentId);
            var lstJsonDeps = dyDeps == null ? new List<JSONObject>() : dyDeps.Select(dyDep =>
            {
                JSONObject jsonDep = new JSONObject();
                string depId = SetJsonStrValue(dyDep, "FDEPTID", jsonDep, "id");
                SetJsonStrValue(dyDep, "FNAME", jsonDep, "name");
                SetJsonStrValue(dyDep, "FNUMBER", jsonDep, "number");

                // Departments are stored without the blank-id check used for organisations, so
                // rows lacking FDEPTID all share one entry.
                this._departmentDict[depId] = jsonDep;
                return jsonDep;
            }).ToList();
            return lstJsonDeps;
        }

        /// <summary>
        /// 从DynamicObject数据中为JSONObject赋值
        /// </summary>
        /// <param name="dyObject"></param>
        /// <param name="objectKey"></param>
        /// <param name="jsonItem"></param>
        /// <param name="dataKey"></param>
        /// <returns></returns>
        public static string SetJsonStrValue(DynamicObject dyObject, string objectKey, JSONObject jsonItem, string dataKey)
        {
            // Returns an empty string and leaves jsonItem unchanged when the column is missing; a
            // null column value becomes an empty string through Convert.ToString.
            if (dyObject == null || jsonItem == null || !dyObject.Contains(objectKey))
                return string.Empty;

            var value = Convert.ToString(dyObject[objectKey]);
            jsonItem[dataKey] = value;

            return value;
        }

        #region 页面以外的处理

        /// <summary>
        /// 获得带有加号的已选人员数量
        /// </summary>
        /// <returns></returns>
        public string GetSelectCountStr()
        {
            // For example, with MaxTitleShowCount 99, 150 selected users give "99+" and 5 give
            // "5".
            string countStr = (this._selectedUserDict.Count > MaxTitleShowCount) ? (MaxTitleShowCount + "+") : Convert.ToString(this._selectedUserDict.Count);
            return countStr;
        }

        /// <summary>
        /// 获取已选人员数量的提示信息
        /// </summary>
        /// <param name="countFormat">组装已选将在外部进行处理的添加</param>
        /// <returns></returns>
        public string GetSelectedUserMsg(string countFormat = null)
        {
            // Formatting runs twice: countFormat wraps the count first, then
            // SelectedUserCountMsgFormat wraps the result.
            var countStr = GetSelectCountStr();
            if (!string.IsNullOrWhiteSpace(countFormat))
                countStr = string.Format(countFormat, countStr);
            return string.Format(this.SelectedUserCountMsgFormat, countStr);
        }

        /// <summary>
        /// 选择人员控件中的文字在资源文件中处理
        /// </summary>
        /// <returns></returns>
        /*
         * 多语言设置:
         * search:搜索，cancle:取消,userHistory:常用,userTitle:用户,selectUserTitle:从当前选择,orgListTitle:从以下选择,deptListTitle:下级部门,noSearchData:无结果,loadMore:加载更多...
         */
        public JSONObject GetLanguageJson()
        {
            // Each key holds a localized caption for the client template.
            var langaugeJson = new JSONObject();
            langaugeJson["search"] = ResManager.LoadKDString("搜索", "00215424000004965");
            langaugeJson["cancle"] = ResManager.LoadKDString("取消", "00215424000004966");
            langaugeJson["userHistory"] = ResManager.LoadKDString("常用", "00215424030048632");
            langaugeJson["userTitle"] = ResManager.LoadKDString("用户", "00215424000004967");
            langaugeJson["selectUserTitle"] = ResManager.LoadKDString("从当前选择", "00215424000004968");
            langaugeJson["orgListTitle"] = ResManager.LoadKDString("从以下选择", "00215424000004969");
            langaugeJson["deptListTitle"] = ResManager.LoadKDString("下级部门","00215424000005034");
            langaugeJson["noSearchData"] = ResManager.LoadKDString("无结果", "00215424000004970");
            langaugeJson["loadMore"] = ResManager.LoadKDString("加载更多...", "00215424000004971");
            return langaugeJson;
        }
        #endregion

        #region 页面处理

        /// <summary>
        /// Loads once: the service result is never null here, so an empty list also stops further
        /// loads. Needs _view and its Context.
        /// </summary>
        private void CheckOrganizationList()
        {
            if (this._organizationList == null)
                this._organizationList = GetOrganizationsThatExistDepartments(this._view.Context);
        }

        /// <summary>
        /// 更新页面上展示的已选人员进行保存
        /// </summary>
        /// <param name="count">选中的人员数量</param>
        public void UpdateSelectedUserInfoInPage(string kdid, string count = "")
        {
            // An empty count falls back to the current selection count string.
            if (_view == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(kdid))
                return;

            count = ObjectUtils.IsNullOrEmptyOrWhiteSpace(count) ? GetSelectCountStr() : count;
            var data = new JSONObject
            {
                {"count", count},
                {"kdid", kdid}
            };
            // The client updates the count shown on the picker identified by kdid.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.changeSelectUser", data);
        }

        /// <summary>
        /// 加载html模板
        /// </summary>
        public void LoadHtmlTemplate()
        {
            // The page class is set before the HTML fragment is added.
            this._view.SetActivePageClassName("kd-mob-select-contact-wrap");
            this._view.AddHtmlFragments("../mobile/template/mob/bosMobSelectContactTpl.html", ""); // 创建一个html片段
        }

        /// <summary>
        /// 加载已经选中的人员
        /// </summary>
        public void LoadSelectUserListInPage(string kdid, JSONObject data = null)
        {
            // The caller's data object is changed in place by adding kdid.
            data = data ?? new JSONObject();
            data["kdid"] = kdid;
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.loadUsers", data);
        }
        /// <summary>
        /// 隐藏搜索界面
        /// </summary>
        /// <param name="kdid"></param>
        public void HideSearchUserInPage(string kdid)
        {
            // Only kdid is sent; the client hides the search view of that picker.
            var data = new JSONObject
            {
                {"kdid", kdid}
            };
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.hideSearch", data);
        }

        /// <summary>
        /// 加载组织结构
        /// </summary>
        public void LoadOrganizationsInPage(string kdid, JSONObject data = null)
        {
            data = data ?? new JSONObject();
            data["kdid"] = kdid;
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.loadOrganizations", data);
        }

        /// <summary>
        /// 加载底部显示的信息
        /// </summary>
        public void LoadNavInPage(string kdid, JSONObject data = null)
        {
            data = data ?? new JSONObject();
            data["kdid"] = kdid;
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.loadNav", data);
        }

        /// <summary>
        /// 显示已选人员界面
        /// </summary>
        /// <param name="action"></param>
        public void ShowSelectedUserForm(Action<FormResult> action)
        {
            // Shows the form with its default caption.
            ShowSelectedUserForm(string.Empty, action);
        }

        /// <summary>
        /// 显示已选人员界面
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        public void ShowSelectedUserForm(string caption, Action<FormResult> action = null)
        {
            // The child form receives the current selection dictionary itself.
            var param = new MobileShowParameter { FormId = "MOB_SelectedContact" };
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(caption))
                param.Caption = caption;
            param.CustomComplexParams["selectedUser"] = this._selectedUserDict;
            this._view.ShowForm(param, res =>
            {
                // 移动端暂时没有处理resulttodata
                var data = res.ReturnData as JSONObject;
                // Runs before the caller's action, so the action sees the selection returned by
                // the form.
                CreateNewSelectedUsers(data, ref this._selectedUserDict);

                if (action == null)
                    return;
                action(res);
            });
        }

        /// <summary>
        /// Acts only when the returned data holds a "selectedUserDict" entry of the dictionary
        /// type; otherwise the selection stays as it was.
        /// </summary>
        private static void CreateNewSelectedUsers(JSONObject data, ref Dictionary<string, JSONObject> selectedUserDict)
        {
            if (data == null) return;
            Dictionary<string, JSONObject> userDict;
            if (data.TryGetValue<Dictionary<string, JSONObject>>("selectedUserDict", null, out userDict)) // 更换人员
                CreateNewSelectedUsers(userDict, ref selectedUserDict);
        }

        private static void CreateNewSelectedUsers(Dictionary<string, JSONObject> userDict,
            ref Dictionary<string, JSONObject> selectedUserDict)
        {
            // 已经是一个了，则不进行处理,即在使用者异步方法中修改了此字典
            if (ReferenceEquals(selectedUserDict, userDict))
                return;
            // The old dictionary is cleared before being replaced, so holders of the old reference
            // see it empty. If the form returns null or an empty dictionary, the field keeps the
            // old, now empty, dictionary.
            selectedUserDict.Clear();
            if (userDict == null || userDict.Count < 1)
                return;
            selectedUserDict = userDict;
        }

        /// <summary>
        /// 显示组织结构界面
        /// </summary>
        /// <param name="action"></param>
        /// <param name="isMultiSelect"></param>
        public void ShowOrgStructureForm(Action<FormResult> action = null, bool isMultiSelect = false)
        {
            // The child form receives the selection dictionary and the multi-select flag.
            var param = new MobileShowParameter { FormId = "MOB_SelectUserByOrgStructure" };
            param.CustomComplexParams["selectedUser"] = this._selectedUserDict;
            param.CustomComplexParams["isMultiSelect"] = isMultiSelect;
            this._view.ShowForm(param, res =>
            {
                // 移动端暂时没有处理resulttodata
                var data = res.ReturnData as JSONObject;
                CreateNewSelectedUsers(data, ref this._selectedUserDict);

                if (action == null)
                    return;
                action(res);
            });
        }

        /// <summary>
        /// 显示组织结构界面-可传入排除的人员【针对流程审批人选择传入排除的人员】
        /// </summary>
        /// <param name="action"></param>
        /// <param name="isMultiSelect"></param>
        /// <param name="excludeUses"></param>
        public void ShowOrgStructureForm(Action<FormResult> action = null, bool isMultiSelect = false, List<string> excludeUses = null, bool includeSelf = true)
        {
            var param = new MobileShowParameter { FormId = "MOB_SelectUserByOrgStructure" };
            param.CustomComplexParams["selectedUser"] = this._selectedUserDict;
            param.CustomComplexParams["isMultiSelect"] = isMultiSelect;
            // The picker's IncludeSelf goes on, so the organisation chart leaves the current user out as the picker does.
            param.CustomComplexParams["IncludeSelf"] = includeSelf;
            // ExcludeUsers is sent only when the list is not empty according to the IsEmpty
            // extension.
            if (!excludeUses.IsEmpty())
                param.CustomComplexParams["ExcludeUsers"] = excludeUses;
            this._view.ShowForm(param, res =>
            {
                // 移动端暂时没有处理resulttodata
                var data = res.ReturnData as JSONObject;
                // Same callback handling as ShowSelectedUserForm: the selection is replaced first,
                // then the caller's action runs.
                CreateNewSelectedUsers(data, ref this._selectedUserDict);

                if (action == null)
                    return;
                action(res);
            });
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        /// <param name="param"></param>
        public void InitPage(JSONObject param = null)
        {
            // The parameter is passed to the client as given, possibly null.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.init", param);
        }

        /// <summary>
        /// 面板加载完成，用于初始化面板承载控件的数据。
        /// </summary>
        /// <param name="param"></param>
        public void OnLoadedPage(JSONObject param = null)
        {
            param = param ?? new JSONObject();
            // Sends the current selection so the client can mark the selected users when the panel
            // has loaded.
            param["selectedUser"] = this._selectedUserDict;
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.loadedPage", param);
        }

        /// <summary>
        /// 绑定搜索
        /// </summary>
        /// <param name="kdid">唯一Id</param>
        public void BindSearchInPage(string kdid)
        {
            var data = new JSONObject();
            data["kdid"] = kdid;
            // Binds the search box of the picker identified by kdid.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.bindSearch", data);
        }

        /// <summary>
        /// 绑定已选人员 点击事件
        /// </summary>
        public void BindSelectedUserCountActionInPage(string kdid)
        {
            var data = new JSONObject();
            data["kdid"] = kdid;
            // Binds the click on the selected-user count of the picker identified by kdid.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.bindSelectedUserCount", data);
        }

        /// <summary>
        /// 绑定选择组织结构按钮 点击事件
        /// </summary>
        public void BindSelectUserByOrgStructureInPage(string kdid)
        {
            var data = new JSONObject();
            data["kdid"] = kdid;
            // Binds the button that opens the organisation structure form for the picker
            // identified by kdid.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.bindSelectUserByOrgStructure", data);
        }

        /// <summary>
        /// 在云之家中关闭窗口
        /// </summary>
        public void ClosePopWithXt()
        {
            // Sent with no data, so it is not tied to one picker instance.
            this._view.InvokeMobileClientJsMethod("MOB_SelectContactTpl.closePop", null);
        }

        /// <summary>
        /// 在云之家中右上角创建关闭按钮
        /// </summary>
        public void CreateReturnBtnPopWithXt()
        {
            var data = new JSONObject();
            data.Put("popTitle", ResManager.LoadKDString("返回", "00215424000004961"));
            data.Put("popTitleCallBackId", "POPCLOSEFORM");
            // Sent as a view action rather than a template function call; POPCLOSEFORM is the
            // callback id of the localized back button.
            this._view.AddAction("CreatePopWithXT", data);
        }
        #endregion
    }
}
