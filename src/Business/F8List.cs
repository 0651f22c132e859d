/*
 * Turns a mobile list into a picker for whatever form is named by the "FormId" open parameter.
 * PreOpenForm stores that id, and OnSetBusinessInfo loads the form's metadata into
 * _srcFormMetadata. The later overrides all read that field without a null check, so they depend
 * on a FormId having been supplied. The overrides filter rows by status flags, fix the case of the
 * filter's number and name keys, and swap list column data indexes. That swap lets the form's own
 * number and name fields show under the standard "FNumber" and "FName" columns.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{	
	public class F8List : F8BaseList
	{
	    /// <summary>
	    /// Set only in PreOpenForm; stays null when no "FormId" custom parameter is passed.
	    /// </summary>
	    private string _formId;
        /// <summary>
        /// Metadata of the form named by _formId, loaded once in OnSetBusinessInfo and shared by
        /// every later override.
        /// </summary>
        private FormMetadata _srcFormMetadata;
        public override void PrepareFilterParameter(FilterArgs e)
        {
            // The "as" cast yields null when the field is missing or is not a BillStatusField, and
            // then the approved-only filter is skipped.
            var billStatusFieldInfo = _srcFormMetadata.BusinessInfo.GetField("FDocumentStatus") as BillStatusField;
            if (View.OpenParameter.IsShowApproved && billStatusFieldInfo != null)
            {
                e.AppendQueryFilter(billStatusFieldInfo.Key + " = 'C'");
            }
            // Added only when the form has this field, so forms without it get no filter on a
            // column they lack.
            if (View.OpenParameter.IsShowUsed && _srcFormMetadata.BusinessInfo.GetField("FFORBIDSTATUS") != null)
            {
                e.AppendQueryFilter("FFORBIDSTATUS='A'");
            }
        }

        public override void PreOpenForm(PreOpenFormEventArgs e)
        {
            base.PreOpenForm(e);
            // A missing parameter leaves _formId unchanged, so OnSetBusinessInfo loads nothing.
            if (e.OpenParameter.GetCustomParameter("FormId") != null)
            {
                _formId = Convert.ToString(e.OpenParameter.GetCustomParameter("FormId"));
            }
        }

        public override void OnSetBusinessInfo(SetBusinessInfoArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_formId))
            {
                _srcFormMetadata = (FormMetadata)MetaDataServiceHelper.Load(Context, _formId, true);
                // Both the mobile and the source business info point at the same loaded object.
                View.MobileBillBusinessInfo = _srcFormMetadata.BusinessInfo;
                View.SrcBillBusinessInfo = _srcFormMetadata.BusinessInfo;
            }
        }

        public override void OnSetLayoutInfo(SetLayoutInfoArgs e)
        {
            // Relies on OnSetBusinessInfo having filled _srcFormMetadata.
            View.MobileBillLayoutInfo = _srcFormMetadata.GetLayoutInfo();
        }

        public override void CreateNewData(BizDataEventArgs e)
        {
            base.CreateNewData(e);
            string numberKey = _srcFormMetadata.BusinessInfo.GetForm().NumberFieldKey;
            string nameKey = _srcFormMetadata.BusinessInfo.GetForm().NameFieldKey;
            // Only a key that differs from "FNumber" by case alone is renamed, e.g. "Fnumber";
            // a filter with no such column is left as it is.
            if (StringUtils.EqualsIgnoreCase(numberKey, "FNumber") && !numberKey.Equals("FNumber") && View.OpenParameter.FilterParameter != null)
            {
                // Equals is case-sensitive here, so only a column keyed exactly "FNumber" is
                // matched and renamed.
                ColumnField column = View.OpenParameter.FilterParameter.ColumnInfo.FirstOrDefault((ColumnField t) => t.Key.Equals("FNumber"));
                if (column != null)
                {
                    column.Key = numberKey;
                }
            }
            if (StringUtils.EqualsIgnoreCase(nameKey, "FName") && !nameKey.Equals("FName") && View.OpenParameter.FilterParameter != null)
            {
                ColumnField column = View.OpenParameter.FilterParameter.ColumnInfo.FirstOrDefault((ColumnField t) => t.Key.Equals("FName"));
                if (column != null)
                {
                    column.Key = nameKey;
                }
            }
        }

        public override void ListCreateColumns(ListCreateColumnsEventArgs e)
        {
            string numberKey = _srcFormMetadata.BusinessInfo.GetForm().NumberFieldKey;
            string nameKey = _srcFormMetadata.BusinessInfo.GetForm().NameFieldKey;
            // Both lookups run before any rename, so the swap cannot pick up a column it just
            // changed. For example, with numberKey "FCode", the "FNumber" column becomes "FCode"
            // and the "FCODE" column becomes "FNumber".
            if ((!StringUtils.EqualsIgnoreCase(numberKey, "FNumber")))
            {
                var number =  (JSONObject)e.Columns.FirstOrDefault(t => ((JSONObject)t)["dataIndex"].ToString() == "FNumber");
                var ownNumber  =  (JSONObject)e.Columns.FirstOrDefault(t => ((JSONObject)t)["dataIndex"].ToString() == numberKey.ToUpper());

                if (number != null)
                {
                    number["dataIndex"] = numberKey;
                }

                if (ownNumber != null)
                {
                    ownNumber["dataIndex"] = "FNumber";
                }            
            }
            // A name key equal to "FNumber" in any case is skipped, so the name swap cannot undo
            // the number swap above.
            if (!StringUtils.EqualsIgnoreCase(nameKey, "FName") && !StringUtils.EqualsIgnoreCase(nameKey, "FNumber"))
            {
                var name = (JSONObject)e.Columns.FirstOrDefault(t => ((JSONObject)t)["dataIndex"].ToString() == "FName");
                // Matches the upper-cased key, as the number lookup does, so a column whose
                // dataIndex keeps the key's original mixed case is not found.
                var ownName = (JSONObject)e.Columns.FirstOrDefault(t => ((JSONObject)t)["dataIndex"].ToString() == nameKey.ToUpper());

                if (name != null)
                {
                    name["dataIndex"] = nameKey;
                }

                if (ownName != null)
                {
                    ownName["dataIndex"] = "FName";
                }
            }
            
        }
	}
}
