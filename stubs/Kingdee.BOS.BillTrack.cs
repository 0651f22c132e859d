// Stand-in for the host platform's bill tracking (not the real thing): the links between bills, the
// linked-bill lookup service, field permissions, field values for display and data masking, all
// worked out from the in-memory store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    public class ViewLinkDataParameter
    {
        public enum Enum_LookUpType
        {
            UpLookup,
            DownLookup,
        }
    }
}

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    /// <summary>A linked bill (or bill entry) on the route of a bill.</summary>
    public class RouteTreeNodeWithTableDefine
    {
        public RouteTreeNode RouteTreeNode { get; set; }
        public TableDefine TableDefine { get; set; }
    }

    public class RouteTreeNode
    {
        public RouteTreeNodeId Id { get; set; }
    }

    /// <summary>The bill's id and the linked entry's id (the bill's id for a head link).</summary>
    public class RouteTreeNodeId
    {
        public long BillId { get; set; }
        public long EId { get; set; }
    }

    public class TableDefine
    {
        public string FormId { get; set; }
        public string EntityKey { get; set; }
    }
}

namespace Kingdee.BOS.Business.Bill.Service.MobileService
{
    /// <summary>
    /// The linked-bill lookup of a bill. Links are BOS_BillLink rows (SourceFormId, SourceBillId,
    /// SourceEntity, SourceEntryId, TargetFormId, TargetBillId, TargetEntity, TargetEntryId); an up
    /// lookup lists the sources of the bill, a down lookup its targets, grouped by form.
    /// </summary>
    public class MobileTrackService
    {
        private readonly IDynamicFormView _view;

        public MobileTrackService(IDynamicFormView view) { _view = view; }

        public List<RouteTreeNodeWithTableDefine> Nodes { get; private set; }
        public ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> UpLookupNodeDict { get; private set; }
        public ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> DownLookupNodeDict { get; private set; }

        public void GetTrackListByPkValue(string formId, string fid)
        {
            var links = Host.Current.Store.Rows("BOS_BillLink");
            var up = links.Where(r => Same(r["TargetFormId"], formId) && Same(r["TargetBillId"], fid)).Select(r => Node(r, "Source")).ToList();
            var down = links.Where(r => Same(r["SourceFormId"], formId) && Same(r["SourceBillId"], fid)).Select(r => Node(r, "Target")).ToList();
            this.Nodes = up.Concat(down).ToList();
            this.UpLookupNodeDict = Group(up);
            this.DownLookupNodeDict = Group(down);
        }

        private static bool Same(object a, object b) => string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);

        private static RouteTreeNodeWithTableDefine Node(DynamicObject link, string side)
        {
            var billId = Convert.ToInt64(link[side + "BillId"]);
            var entryId = link[side + "EntryId"] == null ? billId : Convert.ToInt64(link[side + "EntryId"]);
            return new RouteTreeNodeWithTableDefine
            {
                RouteTreeNode = new RouteTreeNode { Id = new RouteTreeNodeId { BillId = billId, EId = entryId } },
                TableDefine = new TableDefine { FormId = Convert.ToString(link[side + "FormId"]), EntityKey = Convert.ToString(link[side + "Entity"] ?? "FBillHead") },
            };
        }

        private static ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>> Group(List<RouteTreeNodeWithTableDefine> nodes)
        {
            var dict = new ConcurrentDictionary<string, List<RouteTreeNodeWithTableDefine>>();
            foreach (var node in nodes) dict.GetOrAdd(node.TableDefine.FormId, k => new List<RouteTreeNodeWithTableDefine>()).Add(node);
            return dict;
        }

        public RouteTreeNodeWithTableDefine GetFirstNode(List<RouteTreeNodeWithTableDefine> nodes) => nodes?.FirstOrDefault();

        public string GetNodeFormId(RouteTreeNodeWithTableDefine node) => node?.TableDefine?.FormId ?? string.Empty;

        /// <summary>The user may see a form's list unless a ListViewDenied row (UserId, FormId) says otherwise.</summary>
        public bool CheckListViewPermission(string formId)
            => !Host.Current.Store.Rows("ListViewDenied").Any(r => Convert.ToInt64(r["UserId"]) == _view.Context.UserId && Same(r["FormId"], formId));

        public FormMetadata GetFormMetadata(string formId) => Host.Current.GetMetadata(formId);

        public BusinessInfo LoadBusinessInfo(string formId) => string.IsNullOrEmpty(formId) ? null : Host.Current.GetMetadata(formId).BusinessInfo;

        /// <summary>The stored bills of the form with an entry of the entity among the ids (the bill's own id for the head).</summary>
        public DynamicObject[] GetBillDataByEntity(BusinessInfo businessInfo, string entityKey, List<long> entryIds, BusinessInfo includeEntitys)
        {
            var ids = new HashSet<long>(entryIds ?? new List<long>());
            var entity = businessInfo.GetEntity(entityKey);
            return Host.Current.Store.Rows(businessInfo.FormId).Where(bill => entity is EntryEntity
                ? ((bill[entity.EntryName] as DynamicObjectCollection) ?? new DynamicObjectCollection()).Any(row => ids.Contains(Convert.ToInt64(row[0])))
                : ids.Contains(Convert.ToInt64(bill[0]))).ToArray();
        }

        public int GetNodeBillDataCount(string formId, string entityKey, List<RouteTreeNodeWithTableDefine> nodes)
            => this.GetBillDataByEntity(this.LoadBusinessInfo(formId), entityKey, (nodes ?? new List<RouteTreeNodeWithTableDefine>()).Select(n => n.RouteTreeNode.Id.EId).ToList(), null).Length;

        public void ShowBillForm(string formId, string billId)
            => _view.ShowForm(new MobileBillShowParameter { FormId = formId, PKey = billId });
    }

    public static class MobileBillService
    {
        /// <summary>The form's fields narrowed to the given keys, with all its entities.</summary>
        public static BusinessInfo GetQuerySubBusinessInfo(FormMetadata metadata, List<string> fieldKeys) => metadata.BusinessInfo.GetSubBusinessInfo(fieldKeys);

        /// <summary>The user's field permissions on the form: FieldPermission rows (UserId, FormId, FieldKey, Allowed); a row with an OrgId holds only for bills of that main organisation.</summary>
        public static List<FieldAuthResult> GetFieldAuthResultsByMainOrgField(Context ctx, FormMetadata metadata, DynamicObject billData)
            => Host.Current.Store.Rows("FieldPermission").Where(r => Convert.ToInt64(r["UserId"]) == ctx.UserId && Convert.ToString(r["FormId"]) == metadata.Id
                && (r["OrgId"] == null || metadata.BusinessInfo.MainOrgField != null && Store.Same(r["OrgId"], billData?[metadata.BusinessInfo.MainOrgField.PropertyName])))
                .Select(r => new FieldAuthResult { FieldKey = Convert.ToString(r["FieldKey"]), Allowed = Convert.ToBoolean(r["Allowed"] ?? false) }).ToList();

        /// <summary>A field is allowed unless a permission result refuses it.</summary>
        public static bool IsFieldAllow(List<FieldAuthResult> results, string fieldKey)
            => results == null || !results.Any(r => string.Equals(r.FieldKey, fieldKey, StringComparison.OrdinalIgnoreCase) && !r.Allowed);

        /// <summary>Picture, file and attachment fields.</summary>
        public static bool IsImgOrFileField(Field field) => field is ImageField || field is ImageFileServerField || field is AttachmentField;
    }
}

namespace Kingdee.BOS.Core.Permission
{
    public class FieldAuthResult
    {
        public string FieldKey { get; set; }
        public bool Allowed { get; set; }
    }
}

namespace Kingdee.BOS.Web.Utils
{
    public static class MobileFieldValueUitils
    {
        /// <summary>A field's value as the client shows it: base data by name, dates as yyyy-MM-dd, texts as they are.</summary>
        public static object GetValue(FormMetadata metadata, Kingdee.BOS.Model.DynamicForm.DynamicFormModel model, string fieldKey, DynamicObject dataObj, int row, IDynamicFormView view)
        {
            var field = model.BusinessInfo.GetField(fieldKey);
            var value = dataObj?[field.PropertyName];
            if (value is DynamicObject) value = ((DynamicObject)value)["Name"];
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return value is LocaleValue ? value.ToString() : value;
        }
    }
}

namespace Kingdee.BOS.Core.Cvp.Mk
{
    public enum CvpMkShowType
    {
        OutMk,
        InMk,
    }

    /// <summary>Data masking of a form: BOS_CvpMkField rows (FormId, FieldKey, CanShow) name the masked fields and whether the user may reveal them.</summary>
    public class CvpMkHelper
    {
        private readonly List<DynamicObject> _fields;

        public CvpMkHelper(Context ctx, string formId)
        {
            _fields = Host.Current.Store.Rows("BOS_CvpMkField").Where(r => Convert.ToString(r["FormId"]) == formId).ToList();
        }

        private DynamicObject Row(string fieldKey) => _fields.FirstOrDefault(r => string.Equals(Convert.ToString(r["FieldKey"]), fieldKey, StringComparison.OrdinalIgnoreCase));

        public bool IsNeedMk(string fieldKey, CvpMkShowType showType) => this.Row(fieldKey) != null;

        public bool IsShowMskData(string fieldKey, CvpMkShowType showType) => Convert.ToBoolean(this.Row(fieldKey)?["CanShow"] ?? false);

        public object GetMkValue(object value, string fieldKey, CvpMkShowType showType) => new string('*', Convert.ToString(value).Length);
    }
}

namespace Kingdee.BOS.Model.DynamicForm
{
    /// <summary>A model over a data object that no view shows.</summary>
    public class DynamicFormModel
    {
        public BusinessInfo BusinessInfo { get; private set; }
        public DynamicObject DataObject { get; set; }

        public void SetContext(Context ctx, BusinessInfo businessInfo, FormServiceProvider provider) => this.BusinessInfo = businessInfo;
    }
}

namespace Kingdee.BOS.Core
{
    public class FormServiceProvider { }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    public static class DynamicObjectUtils
    {
        public static bool Contains(DynamicObject obj, string name) => obj != null && obj.Contains(name);
    }
}
