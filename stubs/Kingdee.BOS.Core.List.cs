// Stand-in for the host platform (not the real thing): lists (the list view with its page of rows from
// the store, its selection and its filter), list plug-ins and their events, filters, group fields and
// group trees.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HostStandIn;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity.Menu;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Model.List;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>
    /// Reads the list parts of a form description: "numberKey"/"nameKey" (FNumber/FName), "groups"
    /// (keys of the fields the list groups by), a field's "default" (a new row's value), a group
    /// field's "lookup" (the store table of its group nodes: Id, Number, Name, ParentId) and
    /// "isDefault", and "layout" (controls by key; type "list": "columns", "tabMenus", "pageSize").
    /// </summary>
    public static class ListDescription
    {
        public static void Read(FormMetadata meta, JObject desc)
        {
            var info = meta.BusinessInfo;
            var form = info.GetForm();
            form.NumberFieldKey = (string)desc["numberKey"] ?? "FNumber";
            form.NameFieldKey = (string)desc["nameKey"] ?? "FName";
            foreach (var f in (desc["fields"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var field = info.GetField((string)f["key"]);
                field.DefaultValue = Store.FromJson(f["default"]);
                var group = field as GroupField;
                if (group == null) continue;
                group.GroupFormId = meta.Id;
                group.GroupTable = (string)f["lookup"];
                group.DefaultGroupCatalog = (int?)f["isDefault"] ?? 0;
            }
            foreach (var key in (desc["groups"] as JArray ?? new JArray()).Select(k => (string)k))
            {
                var field = info.GetField(key);
                form.FormGroups.Add(new FormGroup { GroupFieldKey = key, GroupField = field, Name = field.Name });
            }
            foreach (var c in (desc["layout"] as JObject ?? new JObject()).Properties())
            {
                var a = c.Value as JObject ?? new JObject();
                var appearance = (string)a["type"] != "list" ? new ControlAppearance() : new MobileListViewAppearance
                {
                    Columns = (a["columns"] as JArray ?? new JArray()).Select(k => (string)k).ToList(),
                    TabMenuValue = (a["tabMenus"] as JArray ?? new JArray()).Select(k => new BaseTabMenu { Key = (string)k }).ToList(),
                    PageSize = (int?)a["pageSize"] ?? 20,
                    MobileListQueryFields = (a["queryFields"] as JArray ?? new JArray()).Select(k => new MSrcField { SrcKey = (string)k }).ToList(),
                    AdvanceFilterOrganSet = (int?)a["advanceFilterOrganSet"] ?? 0,
                };
                appearance.Key = c.Name;
                meta.GetLayoutInfo().Controls[c.Name] = appearance;
                meta.GetLayoutInfo().Add(appearance);
            }
        }
    }

    public class TreeNode
    {
        public string id { get; set; }
        public string parentid { get; set; }
        public string text { get; set; }
        public List<TreeNode> children { get; set; }
        public string cls { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string FullParentNamePath { get; set; }
    }

    public class GroupTreeParameter
    {
        public GroupTreeParameter(BusinessInfo businessInfo, GroupField groupField, long parentGroupId)
        {
            this.BusinessInfo = businessInfo;
            this.GroupField = groupField;
            this.ParentGroupId = parentGroupId;
        }

        public BusinessInfo BusinessInfo { get; private set; }
        public GroupField GroupField { get; private set; }
        public long ParentGroupId { get; private set; }
        public bool IsLookUp { get; set; }
        public bool IsFilterGroupID { get; set; }
    }

    public class GroupTreeQueryParameter : GroupTreeParameter
    {
        public GroupTreeQueryParameter(BusinessInfo businessInfo, GroupField groupField, long parentGroupId) : base(businessInfo, groupField, parentGroupId) { }

        public string Tag { get; set; }
        public string ParentFormId { get; set; }
    }

    public static class FormMetaDataCache
    {
        /// <summary>
        /// This stub ignores ctx and asks the host for the form on every call, with no caching. The
        /// platform's method loads the metadata for the context's data center and keeps it in a
        /// cache.
        /// </summary>
        public static FormMetadata GetCachedFormMetaData(Context ctx, string formId) => Host.Current.GetMetadata(formId);

        /// <summary>
        /// This stub ignores ctx and always returns a new, empty FilterMetaData. The platform's
        /// method returns its loaded filter metadata.
        /// </summary>
        public static FilterMetaData GetCachedFilterMetaData(Context ctx) => new FilterMetaData();
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class GroupField : Field
    {
        public string GroupFormId { get; set; }
        public int DefaultGroupCatalog { get; set; }
        public bool IsFilterGroupId { get; set; }
        /// <summary>The store table of the group nodes.</summary>
        public string GroupTable { get; set; }
    }

    public class BillStatusField : Field
    {
        public List<BillStatusItem> StatusItems { get; } = new List<BillStatusItem>();
    }

    public class LookUpObject
    {
        public string FormId { get; set; }
        public BosStrategyType StrategyType { get; set; }
    }

    public class NumberProperty
    {
        public string PropertyName { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    /// <summary>A dimension the list groups its records by: a group field or a base data field.</summary>
    public class FormGroup
    {
        public string GroupFieldKey { get; set; }
        public Field GroupField { get; set; }
        public LocaleValue Name { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.FieldElement
{
    // MobileProxyField: see Kingdee.BOS.Mobile.cs
}

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity.Menu
{
    public class BaseTabMenu
    {
        public string Key { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class MobileMenuBaseAppearance : ControlAppearance
    {
        public List<BaseTabMenu> TabMenuValue { get; set; }
    }

    public class MobileListViewAppearance : MobileMenuBaseAppearance
    {
        /// <summary>The list's columns (field keys) and its page size.</summary>
        public List<string> Columns { get; set; } = new List<string>();
        public int PageSize { get; set; } = 20;
        /// <summary>The fields the list's filter page offers, and its organisation scope (1: all permitted).</summary>
        public List<MSrcField> MobileListQueryFields { get; set; } = new List<MSrcField>();
        public int AdvanceFilterOrganSet { get; set; }
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterParameter
    {
        public string FilterString { get; set; } = "";
        public string SortString { get; set; } = "";
        public DynamicObject CustomFilter { get; set; }
        /// <summary>Group field key -> group id: the list shows the records of that group.</summary>
        public Dictionary<string, object> SelectedGroupIds { get; set; }
        public List<ColumnField> ColumnInfo { get; set; } = new List<ColumnField>();
        public List<FilterRow> FilterRows { get; set; } = new List<FilterRow>();
        /// <summary>The organisations whose records the list shows.</summary>
        public List<long> IsolationOrgList { get; set; } = new List<long>();
    }

    public class ColumnField
    {
        public string Key { get; set; }
    }

    public class ListRegularFilterParameter : ListShowParameterFilter { }

    public interface ICommonFilterView : IDynamicFormView { }
}

namespace Kingdee.BOS.Core.List
{
    public class ListOpenParameter : DynamicFormShowParameter
    {
        private bool? _isShowApproved, _isShowUsed, _isLookUp;

        /// <summary>The flags default to the custom parameters of the same names.</summary>
        public bool IsShowApproved { get => _isShowApproved ?? this.Flag("IsShowApproved"); set => _isShowApproved = value; }
        public bool IsShowUsed { get => _isShowUsed ?? this.Flag("IsShowUsed"); set => _isShowUsed = value; }
        public bool IsLookUp { get => _isLookUp ?? this.Flag("IsLookUp"); set => _isLookUp = value; }
        public FilterParameter FilterParameter { get; set; } = new FilterParameter();
        /// <summary>The metadata of the bill the list shows.</summary>
        public FormMetadata SrcBillFormMetaData { get; set; }

        private bool Flag(string key) => Convert.ToBoolean(this.GetCustomParameter(key) ?? false);
    }

    public class ListSelectedRow
    {
        public ListSelectedRow(string primaryKeyValue, string entryPrimaryKeyValue, int rowKey, string formId)
        {
            this.PrimaryKeyValue = primaryKeyValue;
            this.EntryPrimaryKeyValue = entryPrimaryKeyValue;
            this.RowKey = rowKey;
            this.FormId = formId;
        }

        public string PrimaryKeyValue { get; set; }
        public string EntryPrimaryKeyValue { get; set; }
        /// <summary>The row's place on its page, from 1.</summary>
        public int RowKey { get; set; }
        public string FormId { get; set; }
        public bool Selected { get; set; }
        public string Name { get; set; }
    }

    public class ListSelectedRowCollection : List<ListSelectedRow> { }

    public interface IListModel : IDynamicFormModel
    {
        FilterParameter FilterParameter { get; set; }
    }

    public interface ITreeListModel
    {
        string CurrGroupParentId { get; set; }
        string CurrSelectIds { get; set; }
    }

    public interface IListView : IDynamicFormView
    {
        new ListOpenParameter OpenParameter { get; }
        new IListModel Model { get; }
        ListSelectedRowCollection CurrentPageRowsInfo { get; }
        ListSelectedRowCollection SelectedRowsInfo { get; }
        ListSelectedRow CurrentSelectedRowInfo { get; }
        void RemoveSelectRows(ListSelectedRowCollection rows);
        void RefreshByFilter();
    }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    public class FilterArgs : EventArgs
    {
        public string FilterString { get; set; } = "";
        public string SortString { get; set; } = "";
        public DynamicObject CustomFilter { get; set; }
        public string QueryFilter { get; private set; } = "";

        public void AppendQueryFilter(string filter) => this.QueryFilter = Kingdee.BOS.Util.StringUtils.JoinFilterString(this.QueryFilter, filter, "AND");
    }

    public class ListInitializeEventArgs : EventArgs { }

    public class EntityRefreshEventArgs : EventArgs { }

    public class PageChangeEventArgs : EventArgs
    {
        public int PageIndex { get; set; }
    }

    public class ListRowDoubleClickArgs : EventArgs
    {
        public int Row { get; set; }
        public bool Cancel { get; set; }
    }

    public class ListCreateColumnsEventArgs : EventArgs
    {
        public JSONArray Columns { get; } = new JSONArray();
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    // SetBusinessInfoArgs, SetLayoutInfoArgs: see Kingdee.BOS.Core.cs
}

namespace Kingdee.BOS.Core.Permission
{
    public enum UserType
    {
        User = 0,
        Administrator = 1,
        SubAdministrator = 2,
    }
}

namespace Kingdee.BOS.Model.List
{
    public class ListModel : HostStandIn.Model, IListModel, ITreeListModel
    {
        public ListModel(FormView view) : base(view)
        {
            this.FilterParameter = (view.OpenParameter as ListOpenParameter)?.FilterParameter ?? new FilterParameter();
        }

        public FilterParameter FilterParameter { get; set; }
        public string PkFieldName => "FID";
        public string ParentFormId { get; set; }
        /// <summary>The organisations the list is limited to (the records' FUseOrgId).</summary>
        public List<long> IsolationOrgList { get; } = new List<long>();
        public string CurrGroupParentId { get; set; }
        public string CurrSelectIds { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn
{
    public interface IMobileListView : IListView, IMobileView
    {
        BusinessInfo MobileBillBusinessInfo { get; set; }
        BusinessInfo SrcBillBusinessInfo { get; set; }
        LayoutInfo MobileBillLayoutInfo { get; set; }
    }

    /// <summary>Base of the mobile list plug-ins.</summary>
    public abstract class AbstractMobileListPlugin : AbstractListPlugIn
    {
        public new IMobileListView View => (IMobileListView)base.View;
        public IListModel ListModel => this.View.Model;

        public virtual void ListInitialize(ListInitializeEventArgs e) { }
        public virtual void ListCreateColumns(ListCreateColumnsEventArgs e) { }
        public virtual void PrepareFilterParameter(FilterArgs e) { }
        public virtual void OnEntityRefresh(EntityRefreshEventArgs e) { }
        public virtual void OnEntityPageChange(PageChangeEventArgs e) { }
        public virtual void ListRowDoubleClick(ListRowDoubleClickArgs e) { }
        public virtual void OnMobilePageActive(MobilePageActiveEventArgs e) { }
    }
}

namespace Kingdee.BOS.Mobile.Web
{
    using Kingdee.BOS.Mobile.PlugIn;

    /// <summary>
    /// The list view: its rows are the stored records of the form named by the custom parameter
    /// FormId (else the list's own form), filtered and sorted, one page at a time; its selection is
    /// that of its list control FList. Client events: EntityRowClick and ListRowDoubleClick {Row}
    /// select the row first (IsMultiSelect: add; a click on a selected row clears it), OnEntityPageChange {PageIndex} and
    /// OnEntityRefresh load the page first.
    /// </summary>
    public class MobileListView : Kingdee.BOS.Web.DynamicForm.AbstractDynamicWebFormView, IMobileListView
    {
        private int _page = 1;

        public BusinessInfo MobileBillBusinessInfo { get; set; }
        public BusinessInfo SrcBillBusinessInfo { get; set; }
        public LayoutInfo MobileBillLayoutInfo { get; set; }
        public new BusinessInfo BillBusinessInfo => this.SrcBillBusinessInfo;
        ListOpenParameter IListView.OpenParameter => (ListOpenParameter)this.OpenParameter;
        IListModel IListView.Model => (IListModel)this.Model;
        public ListSelectedRowCollection CurrentPageRowsInfo { get; private set; } = new ListSelectedRowCollection();

        public ListSelectedRowCollection SelectedRowsInfo
        {
            get
            {
                var rows = new ListSelectedRowCollection();
                foreach (var i in this.ListControl.GetSelectedRows().Where(i => i >= 0 && i < this.CurrentPageRowsInfo.Count))
                {
                    this.CurrentPageRowsInfo[i].Selected = true;
                    rows.Add(this.CurrentPageRowsInfo[i]);
                }
                return rows;
            }
        }

        /// <summary>The row last clicked (the first selected one).</summary>
        public ListSelectedRow CurrentSelectedRowInfo => this.SelectedRowsInfo.FirstOrDefault();

        private MobileListViewControl ListControl => this.GetControl<MobileListViewControl>("FList");

        private MobileListViewAppearance ListAppearance => this.LayoutInfo.GetAppearance("FList") as MobileListViewAppearance;

        private string BillFormId => Convert.ToString(this.OpenParameter.GetCustomParameter("FormId") ?? this.OpenParameter.FormId);

        protected override IDynamicFormModel CreateModel() => new ListModel(this);

        private void FireList(Action<AbstractMobileListPlugin> call) => this.Fire(p => { if (p is AbstractMobileListPlugin) call((AbstractMobileListPlugin)p); });

        internal override void RunOpeningEvents()
        {
            this.SrcBillBusinessInfo = this.MobileBillBusinessInfo = this.Host.GetMetadata(this.BillFormId).BusinessInfo;
            this.OpenParameter.SrcBillFormMetaData = this.Host.GetMetadata(this.BillFormId);
            var filter = ((ListModel)this.Model).FilterParameter;
            var columns = this.ListAppearance?.Columns ?? new List<string>();
            if (filter.ColumnInfo.Count == 0) filter.ColumnInfo.AddRange(columns.Select(k => new ColumnField { Key = k }));
            if (string.IsNullOrWhiteSpace(filter.FilterString)) filter.FilterString = (this.OpenParameter as ListShowParameter)?.ListFilterParameter?.Filter ?? "";
            filter.CustomFilter = this.OpenParameter.GetCustomParameter("CustomFilter") as DynamicObject ?? filter.CustomFilter;
            var pre = new PreOpenFormEventArgs { Context = this.Context, OpenParameter = this.OpenParameter, ParentView = this.ParentFormView ?? this };
            this.Fire(p => p.PreOpenForm(pre));
            if (pre.Cancel) { this.Close(); return; }
            this.FireList(p => p.OnSetBusinessInfo(new SetBusinessInfoArgs()));
            this.FireList(p => p.OnSetLayoutInfo(new SetLayoutInfoArgs()));
            this.Fire(p => p.OnInitialize(new InitializeEventArgs { Paramter = (DynamicFormOpenParameter)this.OpenParameter }));
            this.FireList(p => p.ListInitialize(new ListInitializeEventArgs()));
            this.Fire(p => p.CreateNewData(new BizDataEventArgs()));
            this.Fire(p => p.AfterCreateNewData(EventArgs.Empty));
            var args = new ListCreateColumnsEventArgs();
            args.Columns.AddRange(columns.Select(k => new JSONObject { ["dataIndex"] = k }));
            this.FireList(p => p.ListCreateColumns(args));
            if (args.Columns.Count > 0) Host.Write("FList.columns " + string.Join(",", args.Columns.Select(c => ((JSONObject)c)["dataIndex"])));
            this.Fire(p => p.OnLoad(EventArgs.Empty));
            this.Load(1, false);
            this.Bind();
            // The client draws the rows, with their formats, once the form is bound.
            this.Format();
            this.FireList(p => p.OnEntityRefresh(new EntityRefreshEventArgs()));
        }

        /// <summary>Loads a page: the plug-ins prepare the filter, then the store's records that pass it.</summary>
        private void Load(int page, bool format = true)
        {
            var model = (ListModel)this.Model;
            var parameter = model.FilterParameter;
            var args = new FilterArgs { SortString = parameter.SortString ?? "", CustomFilter = parameter.CustomFilter };
            this.FireList(p => p.PrepareFilterParameter(args));
            var clauses = new List<string> { parameter.FilterString, args.QueryFilter };
            if (parameter.SelectedGroupIds != null) clauses.AddRange(parameter.SelectedGroupIds.Select(g => g.Key + " = '" + g.Value + "'"));
            var orgs = model.IsolationOrgList.Concat(parameter.IsolationOrgList ?? new List<long>()).Distinct().ToList();
            if (orgs.Count > 0) clauses.Add("FUseOrgId in (" + string.Join(",", orgs) + ")");
            clauses.Add(args.FilterString);
            var filter = string.Join(" AND ", clauses.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => c.Trim()));
            var rows = Filter.Sort(this.Host.Store.Query(this.BillFormId, filter), args.SortString);
            var size = this.ListAppearance?.PageSize ?? 20;
            _page = page;
            this.CurrentPageRowsInfo = new ListSelectedRowCollection();
            var pageRows = _pageRows = rows.Skip((page - 1) * size).Take(size).ToList();
            foreach (var row in pageRows)
                this.CurrentPageRowsInfo.Add(new ListSelectedRow(Convert.ToString(row[0]), string.Empty, this.CurrentPageRowsInfo.Count + 1, this.BillFormId));
            this.ListControl.ClearSelection();
            Host.Write("list " + this.BillFormId + " page " + page + ": [" + string.Join(",", this.CurrentPageRowsInfo.Select(r => r.PrimaryKeyValue)) + "]"
                + (filter == "" ? "" : " where " + filter) + (string.IsNullOrWhiteSpace(args.SortString) ? "" : " order by " + args.SortString));
            if (format) this.Format();
        }

        private List<DynamicObject> _pageRows = new List<DynamicObject>();

        /// <summary>The formats the plug-ins give the rows of the page.</summary>
        private void Format()
        {
            for (int i = 0; i < _pageRows.Count; i++)
            {
                var format = new ListFormatConditionArgs { DataRow = new DynamicObjectDataRow(_pageRows[i]) };
                this.Fire(p => (p as AbstractListPlugIn)?.OnFormatRowConditions(format));
                if (format.FormatConditions.Count > 0) Host.Write("format[" + i + "] " + Host.ToJson(format.FormatConditions));
            }
        }

        protected override bool ClientPart(string method, JToken json)
        {
            json = json as JObject;
            switch (method)
            {
                case "EntityRowClick":
                case "ListRowDoubleClick":
                    this.ListControl.ClickRow(((int?)json?["Row"] ?? 0) - 1, Convert.ToBoolean(this.OpenParameter.GetCustomParameter("IsMultiSelect") ?? false), method == "EntityRowClick");
                    return false;
                case "OnEntityPageChange":
                    this.Load((int?)json?["PageIndex"] ?? _page + 1);
                    return false;
                case "OnEntityRefresh":
                    this.Load(_page);
                    return false;
            }
            return base.ClientPart(method, json);
        }

        /// <summary>A refresh loads the page again.</summary>
        public override void Refresh()
        {
            base.Refresh();
            this.Load(_page);
        }

        public void RefreshByFilter()
        {
            this.Load(1);
            this.FireList(p => p.OnEntityRefresh(new EntityRefreshEventArgs()));
        }

        /// <summary>Takes the rows off the page.</summary>
        public void RemoveSelectRows(ListSelectedRowCollection rows)
        {
            var ids = rows.Select(r => r.PrimaryKeyValue).ToList();
            this.CurrentPageRowsInfo.RemoveAll(r => ids.Contains(r.PrimaryKeyValue));
            this.ListControl.ClearSelection();
            Host.Write("FList.removerows [" + string.Join(",", ids) + "]");
        }

        public new ListOpenParameter OpenParameter => (ListOpenParameter)base.OpenParameter;

        public new IListModel Model => (IListModel)base.Model;

        public ICommonFilterModel GetFilterModel() => new ListFilterModel(this.SrcBillBusinessInfo);
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class ListDataServiceHelper
    {
        /// <summary>The group nodes under a parent (0: the top level): rows of the group field's table (Id, Number, Name, ParentId).</summary>
        public static List<TreeNode> GetGroupNodesByPermission(Context ctx, GroupTreeParameter para)
        {
            // This stub returns every child row of the group table with no permission check. The
            // platform's method gives only the group nodes the context's user is permitted to see.
            var rows = Host.Current.Store.Rows(para.GroupField.GroupTable);
            return rows.Where(r => Convert.ToInt64(r["ParentId"] ?? 0) == para.ParentGroupId).Select(r => Node(rows, r)).ToList();
        }

        /// <summary>The group nodes of any level whose name or number holds the text (Tag), with their parents' names.</summary>
        public static List<TreeNode> SearchGroupTreeNodes(Context ctx, GroupTreeQueryParameter para)
        {
            var rows = Host.Current.Store.Rows(para.GroupField.GroupTable);
            return rows.Where(r => Holds(r, para.Tag)).Select(r =>
            {
                var node = Node(rows, r);
                var names = new List<string>();
                for (var p = rows.FirstOrDefault(x => Store.Same(x[0], r["ParentId"])); p != null; p = rows.FirstOrDefault(x => Store.Same(x[0], p["ParentId"])))
                    names.Insert(0, Convert.ToString(p["Name"]));
                node.FullParentNamePath = string.Join("/", names);
                return node;
            }).ToList();
        }

        /// <summary>The records of the field's base data form whose name or number holds the text.</summary>
        public static List<TreeNode> SearchBaseDataNodes(Context ctx, BusinessInfo info, BaseDataField field, string keywords)
            => Host.Current.Store.Rows(field.LookUpObject.FormId).Where(r => Holds(r, keywords)).Select(r => Node(new List<DynamicObject>(), r)).ToList();

        private static bool Holds(DynamicObject row, string text)
            => string.IsNullOrWhiteSpace(text) || Convert.ToString(row["Name"]).Contains(text) || Convert.ToString(row["Number"]).Contains(text);

        private static TreeNode Node(List<DynamicObject> rows, DynamicObject row) => new TreeNode
        {
            id = Convert.ToString(row[0]),
            Number = Convert.ToString(row["Number"]),
            Name = Convert.ToString(row["Name"]),
            cls = rows.Any(x => Store.Same(x["ParentId"], row[0])) ? "parentnode" : "",
        };
    }
}

namespace Kingdee.BOS.KDThread { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Business.Bill { internal class NamespaceMarker { } }
namespace Kingdee.BOS.Core.Permission.Objects { internal class NamespaceMarker { } }
