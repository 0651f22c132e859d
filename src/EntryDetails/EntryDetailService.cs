/*
 * Shows one row of a mobile proxy entry as a header-style detail form and keeps it in step with
 * the parent bill. GetProxyFieldAppearance must run first. It stores the source layout and
 * business metadata and fills _fieldAppearances, taking the field list either from the
 * MOB_BillEntryFieldConfig query or from the proxy entry's own proxy fields, and turns each field
 * into an FBillHead field. FillEntryDetail then copies the row's values from the parent bill model
 * into the detail view. UpdateParentView writes the detail view's values back, first creating an
 * entry row for ADDNEW. The other members read or set parent values by key and row.
 */
using Kingdee.BOS.Contracts.Mutable;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.MobileElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.Bill;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Mobile.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Linq;
using System.Collections.Generic;
namespace Kingdee.BOS.Mobile.FormPlugIns.EntryDetails
{
    /// <summary>
	/// 单据体详情插件
	/// </summary>
    internal class EntryDetailService
    {
        /// <summary>
        /// Parent mobile bill; all reads and write-backs go through its BillModel and BillView.
        /// </summary>
        Mobile.Bill.IMobileBillView _parentBillView;
        /// <summary>
        /// 单据体key
        /// </summary>
        string _entryKey = String.Empty;
        /// <summary>
        /// 行号
        /// </summary>
        int _rowIndex = -1;
        /// <summary>
        /// Detail-form field list built by GetProxyFieldAppearance. FillEntryDetail and
        /// UpdateParentView iterate it without a null check, so they need that method to have run
        /// first.
        /// </summary>
        List<FieldAppearance> _fieldAppearances;
        // 源单界面布局
        LayoutInfo _sourceLayoutInfo;
        // 源单元数据模型
        BusinessInfo _sourceBusinessInfo;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EntryDetailService(Mobile.Bill.IMobileBillView parentView, string entryKey, int rowIndex)
        {
            if (parentView == null)
            {
                throw new ArgumentNullException("parentView");
            }
            // A whitespace key is rejected as well as null, because the key is later used to look
            // up the proxy entity.
            if (string.IsNullOrWhiteSpace(entryKey))
            {
                throw new ArgumentNullException("entryKey");
            }
            _parentBillView = parentView;
            _entryKey = entryKey;
            _rowIndex = rowIndex;
        }

        /// <summary>
        /// 获取代理表头的字段
        /// </summary>
        public List<Field> GetProxyField()
        {
            List<Field> proxyField = new List<Field>();
            // The cast result is used without a null check, so _entryKey must name a
            // MobileProxyEntryEntity.
            var proxyEntity = (_parentBillView.BusinessInfo.GetEntity(_entryKey)) as MobileProxyEntryEntity;
            foreach (var entityField in proxyEntity.Fields.Where(t => t is MobileProxyField))
            {
                var mobileProxyField = (MobileProxyField)entityField;
                // Each proxy field is rebuilt from a CreateCopy of its SourceField, and only
                // MobileProxyField entries are taken.
                var field = ObjectUtils.CreateCopy(mobileProxyField.SourceField) as Field;
                field.FireUpdateEvent = 0;
                field.UpdateActions.Clear();
                field.ChildrenFields.Clear();
                // Update events, update actions and child fields are cleared, and the entity is
                // moved to FBillHead, so the field acts as a plain header field in the detail
                // form.
                field.EntityKey = "FBillHead";
                proxyField.Add(field);
            }
            return proxyField;
        }

        /// <summary>
        /// 获取代理表头的字段外观
        /// </summary>
        public List<FieldAppearance> GetProxyFieldAppearance()
        {
            // The source layout and business info kept here are what CreateFieldAppearance and
            // CreateField read. Those two methods only work after this assignment.
            FormMetadata sourceForm = ObjectUtils.CreateCopy(_parentBillView.BillView.OpenParameter.FormMetaData) as FormMetadata;
            _sourceLayoutInfo = sourceForm.GetLayoutInfo();
            _sourceBusinessInfo = sourceForm.BusinessInfo;

            List<FieldAppearance> proxyFieldAppears = new List<FieldAppearance>();
            // The configuration rows are matched on the parent bill's form id, passed through the
            // @FObjectTypeID parameter.
            var formId = _parentBillView.BillModel.BillBusinessInfo.GetForm().Id;
            string proxyKey = string.Empty;//关联关系的字段标识
            string entryKey = string.Empty;//联查代理分录的关联关系标识
            bool sameFlag = false;//二开的单据体和配置的单据体顺序字段是否相同,相同的时候走联查实体模式
            //代理单据体
            var dyEntry = _parentBillView.BusinessInfo.GetEntity(_entryKey);
            if (dyEntry is MobileProxyEntryEntity)
            {
                proxyKey = (dyEntry as MobileProxyEntryEntity).SourceEntityKey;
            }

            QueryBuilderParemeter query = new QueryBuilderParemeter()
            {
                FormId = "MOB_BillEntryFieldConfig",
                SelectItems = SelectorItemInfo.CreateItems("FFieldKey,FBillFEntryKey"),
                FilterClauseWihtKey = "FObjectTypeID = @FObjectTypeID",
                OrderByClauseWihtKey = "Fseq"
            };
            List<SqlParam> sqlParams = new List<SqlParam>() { new SqlParam("@FObjectTypeID", KDDbType.String, formId) };
            var addNewFieldColl = QueryServiceHelper.GetDynamicObjectCollection(_parentBillView.Context, query, sqlParams);
            if (addNewFieldColl != null && addNewFieldColl.Count > 0)
            {
                // Only the first configured row's entry key is compared, so every configured field
                // is assumed to belong to that entry.
                entryKey = addNewFieldColl[0]["FBillFEntryKey"].ToString();
            }
            // Both keys start as empty strings. The configured list is used only if the query
            // returned rows and their entry key equals the proxy entity's SourceEntityKey. When
            // _entryKey is not a proxy entity, proxyKey stays empty.
            if (proxyKey != null && entryKey != null)
            {
                sameFlag =object.Equals( proxyKey , entryKey);
            }
            //同时满足以下2个条件:1.存在移动端添加的表头字段2.单据体标识和所选分录标识相同
            if (addNewFieldColl != null && addNewFieldColl.Count > 0 && sameFlag != false)
            { 
                var entryRow = 1;
                foreach (var item in addNewFieldColl)
                {
                    if (item["FFieldKey"] != null)
                    {
                        var fieldKey = item["FFieldKey"].ToString();
                        // Configured keys are resolved against the parent's bill layout first, and
                        // a key with no appearance there is skipped.
                        var proxyFieldAppear = _parentBillView.BillView.LayoutInfo.GetFieldAppearance(fieldKey);
                        if (proxyFieldAppear != null)
                        {
                            // As in the proxy branch below, a field missing from the source layout
                            // (null result) is left out.
                            var newFieldApp = CreateFieldAppearance(_parentBillView.Context, proxyFieldAppear);
                            if (newFieldApp != null)
                            {
                                // ZOrderIndex numbers only the appearances that were kept. For
                                // example, three configured keys with the second missing in the
                                // source layout give 1 and 2.
                                newFieldApp.ZOrderIndex = entryRow;
                                proxyFieldAppears.Add(newFieldApp);
                                entryRow++;
                            }
                        }
                    }
                }
            }
            else//走代理单据体方式
            {
                // Fallback: uses the proxy entry's own layout and maps each
                // MobileProxyFieldAppearance back to its SourceFieldAppearance.
                var proxyEntryAppearance = _parentBillView.LayoutInfo.GetEntityAppearance(_entryKey) as MobileProxyEntryEntityAppearance;
                var fields = proxyEntryAppearance.Layoutinfo.GetFieldAppearances().Where(t => t is MobileProxyFieldAppearance);
                var entryRow = 1;
                foreach (var fieldAppearance in fields)
                {
                    var proxyFieldAppearance = (MobileProxyFieldAppearance)fieldAppearance;
                    var newFieldApp = CreateFieldAppearance(_parentBillView.Context, proxyFieldAppearance.SourceFieldAppearance);
                    if (newFieldApp != null)
                    {
                        newFieldApp.ZOrderIndex = entryRow;
                        proxyFieldAppears.Add(newFieldApp);
                        entryRow++;
                    } 
                }
            }
            // The final order follows Tabindex, not the ZOrderIndex just assigned or the Fseq
            // order of the query.
            _fieldAppearances = proxyFieldAppears.OrderBy(t => t.Tabindex).ToList();
            return _fieldAppearances;
        }
        /// <summary>
        /// 创建字段外观
        /// </summary>
        private FieldAppearance CreateFieldAppearance(Context context, FieldAppearance app)
        {
            // 从源单布局信息中获取源字段外观信息
            FieldAppearance newApp = (FieldAppearance)_sourceLayoutInfo.GetAppearance(app.Key);
            // 可能跟据FORMID已经修改删除了字段
            if (newApp == null)
            {
                return null;
            }
           
            // 强制指定容器
            newApp.Container = "";
            // 强制指定实体Key
            newApp.EntityKey = "FBillHead";
            // Fixed sizes: width 300 and label width 100. Height is 30, or 60 for text-area,
            // large-text and large-rich-text fields, and 90 for those field types when the entry
            // role is XT or WX, compared case-insensitively.
            newApp.Width = new LocaleValue("300");
            string height = "30";
            // The type test is made on the appearance that was passed in, not on the one looked up
            // from the source layout.
            if(app is TextAreaFieldAppearance || app is LargeRichTextFieldAppearance || app is LargeTextFieldAppearance)
            {
                height = "60";
                if (StringUtils.EqualsIgnoreCase(context.EntryRole, "XT") || StringUtils.EqualsIgnoreCase(context.EntryRole, "WX"))
                {
                   height = "90";
               }
            }
            newApp.Height = new LocaleValue(height);
           
            newApp.LabelWidth = new LocaleValue("100");
            newApp.Font = null;
            newApp.Visible = 253;
            newApp.VisibleExt = "";
            newApp.Locked = 0;
            newApp.LockedExt = "";

            // The appearance's Field is replaced by the field from the source business info, so
            // the field and its appearance come from the same metadata.
            newApp.Field = CreateField(newApp);

            return newApp;
        }

        /// <summary>
        /// 创建字段对象
        /// </summary>
        private Field CreateField(FieldAppearance newApp)
        {
            // The field is used without a null check, so every key kept by CreateFieldAppearance
            // must also exist in the source business info.
            Field field = _sourceBusinessInfo.GetField(newApp.Key);
            // 清空原有的验证信息
            field.FireUpdateEvent = 0;
            field.UpdateActions.Clear();
            field.ChildrenFields.Clear();
            field.EntityKey = "FBillHead";
            if (field is BaseDataField)
            {
                var BDataField = field as BaseDataField;
                // For base data fields, the lookup filter and advanced filters are cleared, and
                // ParentFormId is set to the parent bill's form id.
                BDataField.Filter = "";
                // 源单formid
                BDataField.ParentFormId = _parentBillView.BillModel.BillBusinessInfo.GetForm().Id;
                // 高级过滤条件
                if (BDataField.AdvancedFilters != null)
                {
                    BDataField.AdvancedFilters.Clear();
                }
            }
            return field;
        }

        /// <summary>
        /// 填充单据头明细
        /// </summary>
        internal void FillEntryDetail(IMobileView view)
        {
            // Needs a non-negative row and a non-empty field list. When GetProxyFieldAppearance
            // has not run, _fieldAppearances is null.
            if (_rowIndex >= 0 && _fieldAppearances.Count > 0)
            {
                // 实体
                Field field = null;
                DynamicObjectCollection rowCollection = null;
                // Finds the data collection of the first detail field that also exists in the
                // parent bill and has entity data. If none is found, field holds the last lookup,
                // which may be null.
                foreach (var fieldApp in _fieldAppearances)
                {
                    field = _parentBillView.BillBusinessInfo.GetField(fieldApp.Field.Key);
                    if (field != null)
                    {
                        rowCollection = _parentBillView.BillModel.GetEntityDataObject(field.Entity);
                        if (rowCollection != null)
                        {
                            break;
                        }
                    }
                }
                // A sub-head entity has a single data row, so row 0 is always read from it.
                if (field != null && field.Entity is SubHeadEntity)
                {
                    _rowIndex = 0;
                }

                if (rowCollection != null && rowCollection.Count >= 0)
                {
                    // Clamps the row to the last existing row. For example, with 3 rows and
                    // _rowIndex 5 the index becomes 2. With 0 rows it becomes -1.
                    if (rowCollection.Count <= _rowIndex)
                    {
                        _rowIndex = rowCollection.Count - 1;
                    }

                    foreach (FieldAppearance app in _fieldAppearances)
                    {
                        // Every field is read from the parent at the same row, including fields
                        // that belong to a different entity than the one found above.
                        var data = _parentBillView.BillModel.GetValue(app.Key, _rowIndex);
                        if (data != null && app.Field is OrgField)
                        {
                            DynamicObject dydatas = data as DynamicObject;
                            // Org values are written straight into the data object: the id
                            // property gets element 0 and the property gets the whole object,
                            // without going through view updates.
                            view.Model.DataObject[app.Field.PropertyName + "_id"] = dydatas[0];
                            view.Model.DataObject[app.Field.PropertyName] = dydatas;
                        }
                        else
                        {
                            // Row -1 targets the detail view's header, where every detail field
                            // lives.
                            this.SetFieldValue(app.Field, view, data, -1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 代理表头数据修改之后更新到原有的单据头上面
        /// </summary>
        internal void UpdateParentView(IMobileView view, OperationStatus status, int newRowIndex)
        {
            if (status == OperationStatus.ADDNEW)//方法是添加新行
            {
                if (newRowIndex == -1)
                {
                    var proxyEntity = (_parentBillView.BusinessInfo.GetEntity(_entryKey)) as MobileProxyEntryEntity;
                    // The row count is taken before CreateNewEntryRow. With 4 existing rows it
                    // gives 4, the index of a row added at the end.
                    _rowIndex = _parentBillView.BillModel.GetEntryRowCount(proxyEntity.SourceEntityKey);
                    _parentBillView.BillModel.CreateNewEntryRow(proxyEntity.SourceEntityKey);
                }
                else
                {
                    // A caller-supplied index is used as given, and no row is created.
                    _rowIndex = newRowIndex;
                }
            }
            // 从附加界面读取已经修改的数据并回填到原单据
            foreach (var fieldApp in _fieldAppearances)
            {
                // Values are taken from the detail view's header and written to the parent at
                // _rowIndex, in the order of _fieldAppearances.
                var value = view.Model.GetValue(fieldApp.Key);
                SetFieldValue(fieldApp.Field, _parentBillView.BillView, value, _rowIndex);
            }
        }
        /// <summary>
        /// 更新字段的值
        /// </summary>
        private void SetFieldValue(Field field, IDynamicFormView view, object value, int rowIndex)
        {
            // BasePropertyField values are not written.
            if (field is BasePropertyField)
            {
                return;
            }
            if (field is MulBaseDataField || field is MulAssistantField)
            {
                DynamicObjectCollection valueColl = value as DynamicObjectCollection;
                if (valueColl != null)
                {
                    // The ids are collected from each collection row's object under the field's
                    // property name, read by its "Id" key. For example, two selected items give a
                    // two-element id array.
                    object[] ids = valueColl.Select(t => (t[field.PropertyName] as DynamicObject)["Id"]).ToArray();
                    if (field is MulAssistantField)
                    {
                        view.Model.SetValue(field.Key, ids, rowIndex);
                    }
                    else
                    {
                        view.UpdateValue(field.Key, rowIndex, ids);
                    }
                }
                else
                {
                    // A missing or non-collection value clears the multi-select field with an
                    // empty string.
                    view.UpdateValue(field.Key, rowIndex, "");
                }
            }
            else if (field is LotField)
            {
                // Lot fields with Auto input mode are set by id like base data. Other input modes
                // take the raw value.
                if (((LotField)field).InputModel == LotField.Enum_InputModel.Auto)
                {
                    SetBaseDataFieldValue(view, field, value, rowIndex);
                }
                else
                {
                    view.UpdateValue(field.Key, rowIndex, value);
                }
            }
            else if (field is BaseDataField || field is RelatedFlexGroupField)
            {
                SetBaseDataFieldValue(view, field, value, rowIndex);
            }
            else
            {
                view.UpdateValue(field.Key, rowIndex, value);
            }
        }

        /// <summary>
        /// 设置基础资料字段的值
        /// </summary>
        private static void SetBaseDataFieldValue(IDynamicFormView view, Field field, object value, int rowIndex)
        {
            // Base data values arrive as DynamicObject, and element 0 of that object is passed as
            // the id. Any other value, null included, clears the field.
            DynamicObject objVal = value as DynamicObject;
            if (objVal != null)
            {
                view.SetItemValueByID(field.Key, objVal[0], rowIndex);
            }
            else
            {
                view.SetItemValueByID(field.Key, null, rowIndex);
            }
        }

        /// <summary>
        /// 取得代理字段的用户组织
        /// </summary>
        internal long GetProxyFieldUserOrgId(string key)
        {
            // The key must name a BaseDataField. Any other field makes bdField null and fails on
            // the next line.
            var bdField = _parentBillView.BillModel.BillBusinessInfo.GetField(key) as BaseDataField;
            if (string.IsNullOrWhiteSpace(bdField.OrgFieldKey))
            {
                return 0;
            }
            // Returns 0 when the org field is itself on the detail form, and also when the base
            // data field has no org field or the key is not an OrgField.
            if (_fieldAppearances != null && _fieldAppearances.Any(t => StringUtils.EqualsIgnoreCase(t.Key, bdField.OrgFieldKey)))
            {
                return 0;
            }
            var orgField = _parentBillView.BillModel.BillBusinessInfo.GetField(bdField.OrgFieldKey) as OrgField;
            if (orgField == null)
            {
                return 0;
            }
            DynamicObject dyVal = null;
            // A header or sub-head org is read without a row. An org in the same entity as bdField
            // is read at _rowIndex. Any other entity yields 0.
            if (orgField.Entity is HeadEntity || orgField.Entity is SubHeadEntity)
            {
                dyVal = _parentBillView.BillModel.GetValue(orgField) as DynamicObject;
            }
            else if (bdField.Entity.Equals(orgField.Entity))
            {
                dyVal = _parentBillView.BillModel.GetValue(orgField, _rowIndex) as DynamicObject;
            }
            if (dyVal != null)
            {
                // Element 0 of the org object is converted to a long and returned as the org id.
                return Convert.ToInt64(dyVal[0]);
            }
            return 0;
        }

        /// <summary>
        /// 取代理字段的值
        /// </summary>
        internal object GetProxyFieldValue(string key, int rowIndex)
        {
            // Reads the parent bill's value for the key at the given row, with no mapping to
            // detail fields.
            return _parentBillView.BillModel.GetValue(key, rowIndex);
        }

        /// <summary>
        /// 设置代理字段的值
        /// </summary>
        internal void SetProxyFieldValue(string key, object value, int rowIndex)
        {
            // Writes through the parent's BillView, not its model, at the caller's row.
            _parentBillView.BillView.UpdateValue(key, rowIndex, value);
        }

        /// <summary>
        /// 设置代理字段值
        /// </summary>
        internal void SetProxyFieldItemValueByID(string key, object value, int rowIndex)
        {
            _parentBillView.BillView.SetItemValueByID(key, value, rowIndex);
        }

        /// <summary>
        /// 设置代理字段值
        /// </summary>
        internal void SetProxyFieldItemValueByNumber(string key, string number, int rowIndex)
        {
            _parentBillView.BillView.SetItemValueByNumber(key, number, rowIndex);
        }

        /// <summary>
        /// 取得原始表单字段值，处理从附加表单里读取表头的值
        /// </summary>
        internal object GetParentViewFieldValue(IDynamicFormView view, string key)
        {
            // 实体
            var field = _parentBillView.BillModel.BillBusinessInfo.GetField(key);
            // 从表头读取数据
            if (field.Entity is HeadEntity || field.Entity is SubHeadEntity)
            {
                // Header and sub-head values come straight from the parent bill, ignoring the
                // detail form.
                return _parentBillView.BillModel.GetValue(field);
            }

            // 从附加界面读取表头数据
            if (_fieldAppearances != null && _fieldAppearances.Any(t => StringUtils.EqualsIgnoreCase(t.Key, key)))
            {
                // A key shown on the detail form is read from the view passed in, so edits not yet
                // written back are returned.
                return view.Model.GetValue(key);
            }
            // Any other field is read from the parent bill at the current _rowIndex.
            return _parentBillView.BillModel.GetValue(field, _rowIndex);
        }
    }
}
