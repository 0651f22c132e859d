// Stand-in for the host platform's service helpers (not the real thing): they read and write the
// in-memory store that the caller fills.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using HostStandIn;

namespace Kingdee.BOS.ServiceHelper
{
    public static class BusinessDataServiceHelper
    {
        /// <summary>The stored rows of a form that pass the filter (fresh copies, as a load gives); the third argument (the object type or the selected fields) doesn't narrow them.</summary>
        public static DynamicObject[] Load(Context ctx, string formId, object typeOrSelector = null, OQLFilter filter = null)
            => Host.Current.Store.Query(formId, filter?.FilterString).Select(r => Copy(formId, r)).ToArray();

        /// <summary>The stored rows of the type's form with those ids.</summary>
        public static DynamicObject[] Load(Context ctx, object[] ids, DynamicObjectType type)
            => ids.Select(id => Host.Current.Store.Find(type.Name, id)).Where(r => r != null).Select(r => Copy(type.Name, r)).ToArray();


        public static DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, OQLFilter filter = null) => Single(type.Name, pk, filter);

        public static DynamicObject LoadSingle(Context ctx, object pk, BusinessInfo info, OQLFilter filter = null) => Single(info.FormId, pk, filter);

        private static DynamicObject Single(string formId, object pk, OQLFilter filter)
        {
            var row = Host.Current.Store.Find(formId, pk);
            return row == null || !Filter.Match(row, filter?.FilterString) ? null : Copy(formId, row);
        }

        /// <summary>Saves objects, each into the table of its type's form.</summary>
        public static DynamicObject[] Save(Context ctx, params DynamicObject[] dataObjects)
            => dataObjects.GroupBy(o => o.DynamicObjectType.Name).SelectMany(g => SaveRows(ctx, g.Key, g.ToArray()).SuccessDataEnity).ToArray();

        public static IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject dataObject, object option = null, string operationNumber = "")
            => SaveRows(ctx, info.FormId, new[] { dataObject });

        public static IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject[] dataObjects, object option = null, string operationNumber = "")
            => SaveRows(ctx, info.FormId, dataObjects);

        public static void Delete(Context ctx, BusinessInfo info, object[] ids)
        {
            Host.Current.Store.Delete(info.FormId, ids);
            Host.Write("deleted " + info.FormId + " " + string.Join(",", ids));
        }

        /// <summary>Stores the objects: a field the description marks required must be filled, the modifier (a FModifierId field) is stamped.</summary>
        private static IOperationResult SaveRows(Context ctx, string formId, DynamicObject[] objs)
        {
            var info = Host.Current.GetMetadata(formId).BusinessInfo;
            var result = new OperationResult();
            var saved = new List<DynamicObject>();
            foreach (var obj in objs)
            {
                var missing = info.Fields.Where(f => f.IsMustInput() && ObjectUtils.IsNullOrEmpty(obj[f.PropertyName]) && ObjectUtils.IsNullOrEmpty(obj[f.PropertyName + "_Id"])).Select(f => f.Name.ToString()).ToList();
                if (missing.Count > 0)
                {
                    result.IsSuccess = false;
                    result.OperateResult.Add(new OperateResult { Message = string.Join(",", missing) + "是必录项", SuccessStatus = false });
                    continue;
                }
                var modifier = info.GetField("FModifierId");
                if (modifier != null) obj[modifier.PropertyName + "_Id"] = ctx.UserId;
                // Stored as a database column holds it: a char as text.
                foreach (var key in obj.Keys.ToList()) if (obj[key] is char) obj[key] = obj[key].ToString();
                Host.Current.Store.SaveCopy(formId, obj);
                saved.Add(obj);
                result.OperateResult.Add(new OperateResult { Name = Convert.ToString(obj[0]), Message = "保存成功", SuccessStatus = true });
            }
            result.SuccessDataEnity.AddRange(saved);
            if (saved.Count > 0) Host.Write("saved " + formId + " " + string.Join(",", saved.Select(o => o[0])));
            return result;
        }

        /// <summary>A fresh copy of a stored row: its type named by the form, its base data references filled from their forms.</summary>
        private static DynamicObject Copy(string formId, DynamicObject row)
        {
            var copy = new DynamicObject(new DynamicObjectType(formId) { PrimaryKeyName = row.DynamicObjectType.PrimaryKeyName });
            foreach (var key in row.Keys) copy.Put(key, Store.Clone(row[key]));
            foreach (var field in Host.Current.GetMetadata(formId).BusinessInfo.Fields.OfType<BaseDataField>())
            {
                var id = copy[field.PropertyName + "_Id"];
                var found = copy[field.PropertyName] == null && id != null && field.LookUpObjectFormId != null ? Host.Current.Store.Find(field.LookUpObjectFormId, id) : null;
                if (found != null) copy[field.PropertyName] = found;
            }
            return copy;
        }

        public static void Delete(Context ctx, object[] pkValues, DynamicObjectType type) => Host.Current.Store.Delete(type.Name, pkValues);

        public static DynamicObject[] Load(Context ctx, string formId) => Load(ctx, formId, null, null);
        /// <summary>The form group types: BOS_FormGroup rows (Id, Number, Name) as FID, FNumber, FName.</summary>
        public static System.Data.DataRowCollection GetFormGroups(Context ctx)
        {
            var table = new System.Data.DataTable();
            foreach (var column in new[] { "FID", "FNumber", "FName" }) table.Columns.Add(column);
            foreach (var r in Host.Current.Store.Rows("BOS_FormGroup")) table.Rows.Add(r[0], r["Number"], Convert.ToString(r["Name"]));
            return table.Rows;
        }
    }

    public static class TimeServiceHelper
    {
        public static DateTime GetSystemDateTime(Context ctx) => DateTime.Now;

        public static DateTime GetUserDateTime(Context ctx) => DateTime.Now;
    }


    public static class SystemParameterServiceHelper
    {
        /// <summary>A system parameter object: the first stored row of the parameter form (e.g. BOS_XunTongConfig), or an empty one.</summary>
        public static DynamicObject Load(Context ctx, long orgId, long acctBookId, string formId, long userId = 0, bool isCache = false)
        {
            var row = Host.Current.Store.Rows(formId).FirstOrDefault() ?? new DynamicObject();
            // Its type has a property for each stored value, as the parameter form's type would.
            foreach (var key in row.Keys.ToList())
                if (!row.DynamicObjectType.Properties.Contains(key)) row.DynamicObjectType.RegisterSimpleProperty(key, typeof(object));
            return row;
        }

        /// <summary>Stores a system parameter object as the parameter form's only row.</summary>
        public static void Save(Context ctx, BusinessInfo info, DynamicObject obj, long orgId, long acctBookId, bool isCache = false, long userId = 0, string extra = "")
        {
            var rows = Host.Current.Store.Rows(info.FormId);
            rows.Clear();
            rows.Add(obj);
            Host.Write("saved parameter " + info.FormId);
        }

        /// <summary>The bills' global parameters: BillGlobalParameter rows (FormId, ...).</summary>
        public static DynamicObject[] LoadBillGlobalParameter(Context ctx, string[] formIds)
            => Host.Current.Store.Rows("BillGlobalParameter").Where(r => formIds.Contains(Convert.ToString(r["FormId"]))).ToArray();
    }

    public static class ScheduleBusinessServiceHelper
    {
        /// <summary>Sets the status of a stored schedule (BOS_Schedule rows: Id, Status).</summary>
        public static void UpdateScheduleStatus(Context ctx, string scheduleId, Kingdee.BOS.Core.ScheduleStatus status)
        {
            var row = Host.Current.Store.Find("BOS_Schedule", scheduleId);
            if (row != null) row["Status"] = status.ToString();
            Host.Write("schedule " + scheduleId + " " + status);
        }
    }

    public static class QueryServiceHelper
    {
        public static DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter para, List<SqlParam> paramList = null)
        {
            var coll = new DynamicObjectCollection();
            var keys = para.SelectItems.Select(i => i.Key).ToList();
            var rows = Host.Current.Store.Rows(para.FormId).SelectMany(r => Flatten(r, keys)).Where(r => Filter.Match(r, para.FilterClauseWihtKey, SqlParam.ToDictionary(paramList)));
            coll.AddRange(Filter.Sort(rows, para.OrderByClauseWihtKey).Select(r => Project(r, para.SelectItems)));
            return coll;
        }

        /// <summary>A stored bill with entry rows: a selected key that only the entry rows hold gives one row per entry row (the head's values with the row's).</summary>
        private static IEnumerable<DynamicObject> Flatten(DynamicObject row, List<string> keys)
        {
            var entry = row.Keys.Select(k => row[k] as DynamicObjectCollection).FirstOrDefault(c => c != null && c.Count > 0 && keys.Any(k => !row.Contains(k) && c[0].Contains(k)));
            if (entry == null) return new[] { row };
            return entry.Select(e =>
            {
                var flat = new DynamicObject();
                foreach (var k in row.Keys.Where(k => !(row[k] is DynamicObjectCollection))) flat[k] = row[k];
                foreach (var k in e.Keys) flat[k] = e[k];
                return flat;
            }).ToList();
        }

        /// <summary>A query row holds the selected fields in order ([0] the first); "A.B" reads B of the record in A, as column A_B.</summary>
        private static DynamicObject Project(DynamicObject row, List<SelectorItemInfo> items)
        {
            if (items == null || items.Count == 0) return row;
            var type = new DynamicObjectType(row.DynamicObjectType.Name) { PrimaryKeyName = items[0].Key.Replace('.', '_') };
            var result = new DynamicObject(type);
            foreach (var item in items)
            {
                object value = row;
                foreach (var part in item.Key.Split('.')) value = (value as DynamicObject)?[part];
                result[item.Key.Replace('.', '_')] = value;
            }
            return result;
        }
    }

    public static class DBServiceHelper
    {
        /// <summary>Runs the SQL on the table after FROM, with its WHERE clause.</summary>
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, List<SqlParam> paramList = null)
        {
            var coll = new DynamicObjectCollection();
            coll.AddRange(Sql.Select(sql, SqlParam.ToDictionary(paramList)));
            return coll;
        }

        /// <summary>Runs an update, insert or delete on the store.</summary>
        public static int Execute(Context ctx, string sql, List<SqlParam> paramList = null) => Sql.Execute(sql, SqlParam.ToDictionary(paramList));

        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string sql, object a, object b, System.Data.CommandType type, params SqlParam[] paramList)
            => ExecuteDynamicObject(ctx, sql, paramList.ToList());
    }

    public static class MetaDataServiceHelper
    {
        public static FormMetadata GetFormMetaData(Context ctx, string formId, object option = null) => Host.Current.GetMetadata(formId);

        public static FormMetadata Load(Context ctx, string formId, bool isDetail = true) => Host.Current.GetMetadata(formId);
    }

    public static class PermissionServiceHelper
    {
        /// <summary>The user's organisations: the rows of ORG_Organization.</summary>
        public static List<Organization> GetUserOrg(Context ctx)
            => Host.Current.Store.Rows("ORG_Organization").Select(r => new Organization
            {
                Id = Convert.ToInt64(r[0]),
                Number = Convert.ToString(r["Number"]),
                Name = Convert.ToString(r["Name"]),
                AcctOrgType = Convert.ToString(r["AcctOrgType"]),
                FunctionIds = Convert.ToString(r["OrgFunctions"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList(),
            }).ToList();

        /// <summary>The organisations of GetUserOrg where the user holds the permission item: FuncPermission rows (UserId, PermissionItemId, OrgId).</summary>
        public static List<long> GetPermissionOrg(Context ctx, Kingdee.BOS.Core.Permission.BusinessObject businessObject, string permissionItemId)
            => GetUserOrg(ctx).Select(o => o.Id).Where(id => Host.Current.Store.Rows("FuncPermission").Any(r => Convert.ToInt64(r["UserId"]) == ctx.UserId
                && Convert.ToString(r["PermissionItemId"]) == permissionItemId && Convert.ToInt64(r["OrgId"] ?? 0) == id)).ToList();

        /// <summary>The organisations the user administers: those of GetUserOrg named by the user's SEC_AdminOrg rows (UserId, OrgId).</summary>
        public static List<Organization> GetUserAdminOrg(Context ctx)
        {
            var ids = Host.Current.Store.Rows("SEC_AdminOrg").Where(r => Convert.ToInt64(r["UserId"]) == ctx.UserId).Select(r => Convert.ToInt64(r["OrgId"])).ToList();
            return GetUserOrg(ctx).Where(o => ids.Contains(o.Id)).ToList();
        }
    }

    public static class UserParamterServiceHelper
    {
        /// <summary>Stores a user parameter as a row of UserParameter (UserId, Key, Value).</summary>
        public static void Save(Context ctx, string key, long userId, string value, string subKey = "", bool isShare = false)
        {
            var row = Row(userId, key);
            if (row == null) Host.Current.Store.Rows("UserParameter").Add(row = new DynamicObject { ["UserId"] = userId, ["Key"] = key });
            row["Value"] = value;
        }

        /// <summary>The user's UserParameter row of a key, or null.</summary>
        private static DynamicObject Row(long userId, string key)
            => Host.Current.Store.Rows("UserParameter").FirstOrDefault(r => Convert.ToInt64(r["UserId"]) == userId && Convert.ToString(r["Key"]) == key);

        /// <summary>The user's parameters of a form: the UserParameter row (UserId, Key = form id), as an object of the parameter form's type.</summary>
        public static DynamicObject Load(Context ctx, BusinessInfo info, long userId, string formId, string key)
        {
            var row = Row(userId, formId);
            if (row == null) return null;
            var obj = new DynamicObject(info.GetDynamicObjectType());
            foreach (var k in row.Keys) obj[k] = row[k];
            return obj;
        }
    }

    public static class UserXunTongServiceHelper
    {
        /// <summary>Outside server: the call is logged; the open id is the FOPENID of the user's T_SEC_XTuserMap row (FUSERID), or empty.</summary>
        public static string GetXunTongOpenID(Context ctx, int userId)
        {
            Host.Write("xuntong GetXunTongOpenID " + userId);
            return Convert.ToString(Host.Current.Store.Rows("T_SEC_XTuserMap").FirstOrDefault(r => Convert.ToInt64(r["FUSERID"]) == userId)?["FOPENID"]);
        }
    }

    public class SqlParam
    {
        public SqlParam(string name, object dbType, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        internal static Dictionary<string, object> ToDictionary(IEnumerable<SqlParam> list)
            => (list ?? Enumerable.Empty<SqlParam>()).ToDictionary(p => p.Name.StartsWith("@") ? p.Name : "@" + p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
    }
}

namespace Kingdee.BOS.ServiceHelper.YunZhiJia
{
    public static class YunZhiJiaAccessServiceHelper
    {
        /// <summary>Outside server: the call is logged; the image keys come from YZJ_PersonImg rows (UserId, ImageKey), or nothing.</summary>
        public static JSONObject GetPersonImgsByUserIds(Context ctx, List<int> userIds, object option)
        {
            Host.Write("yunzhijia GetPersonImgsByUserIds " + string.Join(",", userIds));
            var rows = Host.Current.Store.Rows("YZJ_PersonImg").Where(r => userIds.Contains(Convert.ToInt32(r["UserId"]))).ToList();
            if (rows.Count == 0) return null;
            var result = new JSONObject();
            foreach (var r in rows) result[Convert.ToString(r["UserId"])] = r["ImageKey"];
            return result;
        }
    }
}

namespace Kingdee.BOS.Core.Permission
{
    public class Organization
    {
        public long Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public List<long> FunctionIds { get; set; }
        public string AcctOrgType { get; set; }
    }

    public class PermissionAuthResult
    {
        public string Id { get; set; }
        public bool Passed { get; set; }
    }
}

namespace Kingdee.BOS.JSON
{
    public class JSONObject : Dictionary<string, object>
    {
        public object Get(string key)
        {
            object v;
            return this.TryGetValue(key, out v) ? v : null;
        }

        public void Put(string key, object value) => this[key] = value;

        public string GetString(string key) => Convert.ToString(this.Get(key));

        /// <summary>The value of a key as T; false (and the default) when it is missing or of another kind.</summary>
        public bool TryGetValue<T>(string key, T defaultValue, out T value)
        {
            object v;
            value = defaultValue;
            if (!this.TryGetValue(key, out v) || v == null) return false;
            if (v is T) { value = (T)v; return true; }
            try { value = (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture); return true; }
            catch (Exception) { return false; }
        }
        public object GetValue(string key) => this.Get(key);

        public override string ToString() => Host.ToJson(this);

        public string ToJSONString() => Host.ToJson(this);
        public static JSONObject Parse(string json) => (JSONObject)JSONConvert.FromToken(Newtonsoft.Json.Linq.JObject.Parse(json), typeof(JSONObject));

        /// <summary>The value of a key converted to T, or the default when the key is missing.</summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            var v = this.Get(key);
            return v == null ? defaultValue : (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class JSONArray : List<object>
    {
        public override string ToString() => Host.ToJson(this);
    }

    public static class JSONConvert
    {
        internal static object FromToken(Newtonsoft.Json.Linq.JToken token, Type type)
        {
            if (token is Newtonsoft.Json.Linq.JObject)
            {
                var o = new JSONObject();
                foreach (var p in ((Newtonsoft.Json.Linq.JObject)token).Properties()) o[p.Name] = Value(p.Value);
                return o;
            }
            if (token is Newtonsoft.Json.Linq.JArray)
            {
                var a = new JSONArray();
                foreach (var item in token) a.Add(Value(item));
                return a;
            }
            return ((Newtonsoft.Json.Linq.JValue)token).Value;
        }

        private static object Value(Newtonsoft.Json.Linq.JToken t) => t is Newtonsoft.Json.Linq.JValue ? ((Newtonsoft.Json.Linq.JValue)t).Value : FromToken(t, null);
    }
}

namespace Kingdee.BOS.Mobile.ServiceHelper
{
    public class UserCommonFunction
    {
        public string FunctionId { get; set; }
        public string FunctionName { get; set; }
        public string AppIcon { get; set; }
        public string FormId { get; set; }
        public string ShowType { get; set; }
        public bool IsAdd { get; set; }
        public bool IsSysPreSet { get; set; }
    }

    public class AllowObjectPermissionAction
    {
        public string Id { get; set; }
        public string InvName { get; set; }
    }

    public static class MobileServiceHelper
    {
        /// <summary>Stores a sign-in as a MOB_SignInInfo row.</summary>
        public static Kingdee.BOS.Core.DynamicForm.IOperationResult SaveSignInInfo(Context ctx, Kingdee.BOS.Mobile.Business.SignInInfo info)
        {
            var row = Host.Current.Store.Save("MOB_SignInInfo", new DynamicObject
            {
                ["FUserId"] = info.UserId,
                ["FSignInTime"] = info.SignInTime,
                ["FAddress"] = info.Address,
                ["FLatitude"] = info.Latitude,
                ["FLongitude"] = info.Longitude,
            });
            Host.Write("signed in " + info.Address + " (" + info.Latitude + "," + info.Longitude + ")");
            var result = new Kingdee.BOS.Core.DynamicForm.OperationResult();
            result.SuccessDataEnity.Add(row);
            return result;
        }

        /// <summary>The form the user chose as common-function console: MOB_UserCoreConsole row (UserId, FormId).</summary>
        public static string GetMobileUserCoreConsole(Context ctx)
            => Convert.ToString(Host.Current.Store.Rows("MOB_UserCoreConsole").FirstOrDefault(r => Convert.ToInt64(r["UserId"]) == ctx.UserId)?["FormId"]);

        /// <summary>Permitted object actions: AllowObjectPermission rows (Id, InvName, IsPad).</summary>
        public static List<AllowObjectPermissionAction> GetAllowObjectPermissionActions(Context ctx, bool isPad)
            => Host.Current.Store.Rows("AllowObjectPermission").Where(r => Convert.ToBoolean(r["IsPad"] ?? false) == isPad)
                .Select(r => new AllowObjectPermissionAction { Id = Convert.ToString(r["Id"]), InvName = Convert.ToString(r["InvName"]) }).ToList();

        public static List<UserCommonFunction> GetUserCommonFunction(Context ctx) => CommonFunctions(false);

        public static List<UserCommonFunction> GetUserCommonFunctionForPad(Context ctx) => CommonFunctions(true);

        /// <summary>Common functions: MOB_UserCommonFunction rows (FunctionId, FunctionName, AppIcon, FormId, ShowType, IsAdd, IsSysPreSet, IsPad).</summary>
        private static List<UserCommonFunction> CommonFunctions(bool isPad)
            => Host.Current.Store.Rows("MOB_UserCommonFunction").Where(r => Convert.ToBoolean(r["IsPad"] ?? false) == isPad).Select(r => new UserCommonFunction
            {
                FunctionId = Convert.ToString(r["FunctionId"]),
                FunctionName = Convert.ToString(r["FunctionName"]),
                AppIcon = Convert.ToString(r["AppIcon"]),
                FormId = r["FormId"]?.ToString(),
                ShowType = Convert.ToString(r["ShowType"]),
                IsAdd = Convert.ToBoolean(r["IsAdd"] ?? false),
                IsSysPreSet = Convert.ToBoolean(r["IsSysPreSet"] ?? false),
            }).ToList();

        /// <summary>Saves the IsAdd flag of each function.</summary>
        public static void SaveUserCommonFunction(Context ctx, UserCommonFunction[] functions)
        {
            foreach (var f in functions)
            {
                var row = Host.Current.Store.Rows("MOB_UserCommonFunction").FirstOrDefault(r => Convert.ToString(r["FunctionId"]) == f.FunctionId);
                if (row != null) row["IsAdd"] = f.IsAdd;
            }
            Host.Write("saved common functions " + string.Join(",", functions.Where(f => f.IsAdd).Select(f => f.FunctionId)));
        }

        /// <summary>Users (SEC_User rows: Id, UserAccount, Name) whose name or account holds the key; a key "1,2@UserSelectRecord" names the users; a page of limit rows.</summary>
        public static DynamicObject[] SearchContacts(Context ctx, string searchKey, int pageIndex, int limit, int lcid, bool includeSelf)
            => Page(Users(ctx, searchKey, includeSelf, null), pageIndex, limit);

        /// <summary>As SearchContacts, among the users of a department (and its sub-departments) or of an organisation.</summary>
        public static DynamicObject[] SearchContactsByDept(Context ctx, string searchKey, int pageIndex, int limit, int lcid, bool includeSelf, int orgId, int deptId)
            => Page(Users(ctx, searchKey, includeSelf, UserIdsOf(orgId, deptId)), pageIndex, limit);

        /// <summary>The users of a department and its sub-departments.</summary>
        public static DynamicObject[] GetContactsByOrgDept(Context ctx, int orgId, int deptId, bool includeSelf)
            => Users(ctx, null, includeSelf, UserIdsOf(orgId, deptId)).ToArray();

        /// <summary>Posts, departments and employee names of users: SEC_UserPost rows (UserId, OrgId, DeptId, DeptName, PostName, EmpName).</summary>
        public static DynamicObjectCollection GetSelectContactRelatedInfo(Context ctx, IList<string> userIds)
            => Posts(userIds, p => true);

        /// <summary>As GetSelectContactRelatedInfo, the posts in a department and its sub-departments.</summary>
        public static DynamicObjectCollection GetSelectContactRelatedInfoByOrdDept(Context ctx, IList<string> userIds, int orgId, int deptId)
        {
            var depts = DeptTree(deptId);
            return Posts(userIds, p => (orgId <= 0 || Convert.ToInt32(p["OrgId"]) == orgId) && (deptId <= 0 || depts.Contains(Convert.ToInt32(p["DeptId"]))));
        }

        /// <summary>Organisations (ORG_Organization) that have departments (BD_Department rows: DeptId, Name, Number, OrgId, ParentId).</summary>
        public static DynamicObjectCollection GetOrganizationsThatExistDepartments(Context ctx)
        {
            var coll = new DynamicObjectCollection();
            var depts = Host.Current.Store.Rows("BD_Department");
            foreach (var org in Host.Current.Store.Rows("ORG_Organization").Where(o => depts.Any(d => Store.Same(d["OrgId"], o[0]))))
                coll.Add(new DynamicObject { ["FORGID"] = org[0], ["FNAME"] = Convert.ToString(org["Name"]), ["FNUMBER"] = org["Number"] });
            return coll;
        }

        /// <summary>The departments under a parent (0: the top ones) of an organisation (0: any).</summary>
        public static DynamicObjectCollection GetDepartmentsByOrgId(Context ctx, int orgId, int parentId)
        {
            var coll = new DynamicObjectCollection();
            coll.AddRange(Host.Current.Store.Rows("BD_Department").Where(d => (orgId <= 0 || Convert.ToInt32(d["OrgId"]) == orgId) && Convert.ToInt32(d["ParentId"] ?? 0) == parentId));
            return coll;
        }

        private static List<DynamicObject> Users(Context ctx, string searchKey, bool includeSelf, ICollection<string> within)
        {
            var key = searchKey ?? "";
            var named = key.EndsWith("@UserSelectRecord") ? key.Substring(0, key.Length - "@UserSelectRecord".Length).Split(',') : null;
            return Host.Current.Store.Rows("SEC_User").Where(u =>
            {
                var id = Convert.ToString(u[0]);
                if (!includeSelf && id == Convert.ToString(ctx.UserId)) return false;
                if (within != null && !within.Contains(id)) return false;
                if (named != null) return named.Contains(id);
                return Convert.ToString(u["Name"]).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 || Convert.ToString(u["UserAccount"]).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0;
            }).ToList();
        }

        private static DynamicObject[] Page(List<DynamicObject> rows, int pageIndex, int limit) => rows.Skip(pageIndex * limit).Take(limit).ToArray();

        private static HashSet<int> DeptTree(int deptId)
        {
            var tree = new HashSet<int> { deptId };
            var depts = Host.Current.Store.Rows("BD_Department");
            int count;
            do
            {
                count = tree.Count;
                foreach (var d in depts.Where(d => tree.Contains(Convert.ToInt32(d["ParentId"] ?? 0))).ToList()) tree.Add(Convert.ToInt32(d["DeptId"]));
            } while (tree.Count > count);
            return tree;
        }

        /// <summary>The ids of the users with a post in the department's tree, or in the organisation; null when neither is given.</summary>
        private static ICollection<string> UserIdsOf(int orgId, int deptId)
        {
            if (orgId <= 0 && deptId <= 0) return null;
            var depts = DeptTree(deptId);
            return new HashSet<string>(Host.Current.Store.Rows("SEC_UserPost")
                .Where(p => (orgId <= 0 || Convert.ToInt32(p["OrgId"]) == orgId) && (deptId <= 0 || depts.Contains(Convert.ToInt32(p["DeptId"]))))
                .Select(p => Convert.ToString(p["UserId"])));
        }

        private static DynamicObjectCollection Posts(IList<string> userIds, Func<DynamicObject, bool> where)
        {
            var coll = new DynamicObjectCollection();
            coll.AddRange(Host.Current.Store.Rows("SEC_UserPost").Where(p => userIds.Contains(Convert.ToString(p["UserId"])) && where(p)));
            return coll;
        }

        /// <summary>Takes a function off the user's common functions.</summary>
        public static void DeleteUserCommonFunction(Context ctx, string functionId)
        {
            foreach (var row in Host.Current.Store.Rows("MOB_UserCommonFunction").Where(r => Convert.ToString(r["FunctionId"]) == functionId))
                row["IsAdd"] = row["IsSysPreSet"] = false;
            Host.Write("deleted common function " + functionId);
        }

        /// <summary>Whether the client is a new one: the MOB_Parameter row IsNewClient (true when none).</summary>
        public static bool IsNewClient() => Parameter("IsNewClient") ?? true;

        /// <summary>Whether attachments follow the user's permissions: the MOB_Parameter row IsCheckMobAttachmentPermission (false when none).</summary>
        public static bool IsCheckMobAttachmentPermission(Context ctx) => Parameter("IsCheckMobAttachmentPermission") ?? false;

        private static bool? Parameter(string key)
        {
            var row = Host.Current.Store.Rows("MOB_Parameter").FirstOrDefault(r => Convert.ToString(r["Key"]) == key);
            return row == null ? (bool?)null : Convert.ToBoolean(row["Value"]);
        }

        /// <summary>The mappings of desktop lookup forms to mobile ones: MOB_CustF8List rows that pass the filter.</summary>
        public static DynamicObjectCollection GetCustF8List(Context ctx, OQLFilter filter)
        {
            var rows = new DynamicObjectCollection();
            rows.AddRange(Host.Current.Store.Query("MOB_CustF8List", filter?.FilterString));
            return rows;
        }

        /// <summary>Stores the mapping rows (the lookups by number) and deletes the rows of those ids.</summary>
        public static Kingdee.BOS.Core.DynamicForm.IOperationResult SaveCustF8List(Context ctx, DynamicObject[] rows, string[] deletedIds)
        {
            foreach (var r in rows)
            {
                Host.Current.Store.Save("MOB_CustF8List", new DynamicObject
                {
                    ["FID"] = r["ID"],
                    ["FOBJECTTYPEID"] = (r["ObjectTypeId"] as DynamicObject)?["Number"],
                    ["FMOBILEOBJECTTYPEID"] = (r["MobileObjectTypeId"] as DynamicObject)?["Number"],
                    ["FMODIFIERID"] = r["ModifierId_Id"],
                    ["FMODIFYDATE"] = r["ModifyDate"],
                    ["FCLASSNAME"] = r["ClassName"],
                    ["FISDEFAULT"] = r["IsDefault"],
                    ["FISSYS"] = r["IsSys"],
                });
            }
            Host.Current.Store.Delete("MOB_CustF8List", deletedIds);
            Host.Write("saved mappings [" + string.Join(",", rows.Select(r => r["ID"])) + "] deleted [" + string.Join(",", deletedIds) + "]");
            return new Kingdee.BOS.Core.DynamicForm.OperationResult { IsSuccess = true };
        }
    }
}

namespace Kingdee.BOS.ServiceHelper.CollaborativeCloud
{
    public static class CollaborativeCloudServiceHelper
    {
        /// <summary>Adapts a text to the collaborative cloud's naming; the stand-in keeps it as it is.</summary>
        public static string AdaptCollaborativeCloud(Context ctx, string text) => text;
    }
}
