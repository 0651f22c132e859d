// Stand-in for the host platform (not the real thing): the common filter (filter fields, rows, compare
// types and the SQL they make), the query info of a bill, and the filter model of a list.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Newtonsoft.Json;

namespace Kingdee.BOS.Core.CommonFilter
{
    /// <summary>A condition: a filter field compared with a value.</summary>
    public class FilterRow
    {
        [JsonIgnore]
        public FilterField FilterField { get; set; }
        public CompareType CompareType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A comparison; Format makes its SQL from the column and the value.</summary>
    public class CompareType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        [JsonIgnore]
        public string Format { get; set; }
    }

    /// <summary>
    /// The compare types: 17 contains, 29 equals, 39 at least, 16 at most. A field's condition type
    /// offers: "text" 17 and 29, "number" 29, 39 and 16, "enum" 29.
    /// </summary>
    public class FilterMetaData
    {
        public List<CompareType> CompareTypes { get; } = new List<CompareType>
        {
            new CompareType { Id = "17", Name = "包含", Format = "{0} like '%{1}%'" },
            new CompareType { Id = "29", Name = "等于", Format = "{0} = '{1}'" },
            new CompareType { Id = "39", Name = "大于或等于", Format = "{0} >= '{1}'" },
            new CompareType { Id = "16", Name = "小于或等于", Format = "{0} <= '{1}'" },
        };

        public CompareType GetCompareTypesByID(string id) => this.CompareTypes.FirstOrDefault(c => c.Id == id);

        public List<CompareType> GetCompareTypes(string group)
            => (group == "number" ? new[] { "29", "39", "16" } : group == "enum" ? new[] { "29" } : new[] { "17", "29" }).Select(this.GetCompareTypesByID).ToList();
    }

    public interface IFilterField { }

    public class FilterField : IFilterField
    {
        public LocaleValue Caption { get; set; }
        public string FieldName { get; set; }
        public string EntityKey { get; set; }
        public string FieldType { get; set; }
        public string CompareGroupID { get; set; }
        public object Editor { get; set; }
        public List<CompareType> CompareType { get; set; } = new List<CompareType>();
        public string DefaultCompareID { get; set; }
    }

    /// <summary>A base data filter field: compared on a field (SrcFieldName "FKey.FName") of the looked-up records.</summary>
    public class FilterLookUpField : FilterField
    {
        public Field LookUpField { get; set; }
        public string SrcFieldName { get; set; }
    }

    public class FilterObject
    {
        public FilterMetaData FilterMetaData { get; set; }
        public List<FilterField> FilterFieldList { get; } = new List<FilterField>();
        public List<FilterRow> FilterRows { get; } = new List<FilterRow>();
        public string SelectEntity { get; private set; }

        /// <summary>Adds a field with the compare types of its group.</summary>
        public void AddField(FilterField field)
        {
            field.CompareType = this.FilterMetaData.GetCompareTypes(field.CompareGroupID);
            this.FilterFieldList.Add(field);
        }

        public void SetSelectEntity(string entityKey) => this.SelectEntity = entityKey;

        /// <summary>The rows' conditions joined by AND; a base data row selects the records whose field matches.</summary>
        public string GetFilterSQLString(Context ctx, DateTime now)
        {
            var clauses = new List<string>();
            foreach (var row in this.FilterRows.Where(r => r.FilterField != null && r.CompareType != null))
            {
                var value = (row.Value ?? "").Replace("'", "''");
                var lookUp = row.FilterField as FilterLookUpField;
                var baseData = lookUp?.LookUpField as BaseDataField;
                if (baseData == null)
                    clauses.Add(string.Format(row.CompareType.Format, row.FilterField.FieldName, value));
                else
                    clauses.Add(row.FilterField.FieldName + " in (select FID from " + baseData.LookUpObjectFormId + " where "
                        + string.Format(row.CompareType.Format, lookUp.SrcFieldName.Substring(lookUp.SrcFieldName.IndexOf('.') + 1), value) + ")");
            }
            return string.Join(" AND ", clauses);
        }
    }

    public interface ICommonFilterModel
    {
        IFilterField GetFilterField(string key);
        bool IsUseOrgFilter(out string filterString, BusinessInfo businessInfo, object option);
    }

    /// <summary>A list's filter model: base data fields of its bill are lookup fields; a bill with a use organisation field is filtered by organisation.</summary>
    public class ListFilterModel : ICommonFilterModel
    {
        private readonly BusinessInfo _info;

        public ListFilterModel(BusinessInfo info) { _info = info; }

        public IFilterField GetFilterField(string key)
        {
            var field = _info?.GetField(key) as BaseDataField;
            return field == null ? null : new FilterLookUpField { FieldName = field.FieldName, LookUpField = field, SrcFieldName = field.FieldName + ".FName" };
        }

        public bool IsUseOrgFilter(out string filterString, BusinessInfo businessInfo, object option)
        {
            filterString = string.Empty;
            return !string.IsNullOrEmpty(businessInfo?.GetForm().UseOrgFieldKey);
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    /// <summary>The columns a query of the bill can select: one per field, a base data field as a lookup.</summary>
    public class QueryInfo
    {
        public QueryInfo(BusinessInfo info)
        {
            foreach (var field in info.Fields)
            {
                var select = field is BaseDataField ? new SelectLookUpField { LookUpField = field, DispalyFieldName = field.FieldName + ".FName" } : new SelectField();
                select.Key = field.FieldName;
                select.Caption = field.Name;
                select.EntityTable = field.Entity;
                select.FieldType = field.GetType().Name;
                this.SelectFields.Add(select);
            }
        }

        public List<SelectField> SelectFields { get; } = new List<SelectField>();
    }

    public class SelectField
    {
        public string Key { get; set; }
        public LocaleValue Caption { get; set; }
        public Entity EntityTable { get; set; }
        public string FieldType { get; set; }
    }

    public class SelectLookUpField : SelectField
    {
        public Field LookUpField { get; set; }
        public string DispalyFieldName { get; set; }
    }

    public class SelectFlexField : SelectField { }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    /// <summary>A base data lookup opened from a filter input.</summary>
    public class BeforeFilterGridF7SelectEventArgs : EventArgs
    {
        public string Key { get; set; }
        public Kingdee.BOS.Core.CommonFilter.ICommonFilterModel CommonFilterModel { get; set; }
        public Kingdee.BOS.Core.DynamicForm.DynamicFormShowParameter DynamicFormShowParameter { get; set; }
    }
}

namespace Kingdee.BOS.Core.Permission
{
    public class BusinessObject
    {
        public string Id { get; set; }
        public int PermissionControl { get; set; }
        public string SubSystemId { get; set; }
    }
}

namespace Kingdee.BOS.Web.DynamicForm
{
    /// <summary>A form view of the web client.</summary>
    public abstract class AbstractDynamicWebFormView : HostStandIn.FormView { }
}

namespace Kingdee.BOS.Web.List { internal class NamespaceMarker { } }
