/*
 * Drives a bill form on which a user picks a document type, then one of its detail tables, and
 * lists which of that document's fields a mobile screen shows. Choosing the document fills the
 * detail-table combo from the document's metadata. Setting that combo fires DataChanged again,
 * where the isBillChanged flag decides whether all configured rows or only the body-field rows are
 * cleared. Field rows are added through a picker form whose callback looks each chosen key up in
 * the document's metadata and writes its key, name, type, location and a head flag. Toolbar
 * buttons reorder rows by swapping Seq values, and saving is refused above 30 rows.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 移动平台单据设置插件
    /// </summary>
    [Description("移动平台单据设置插件"), HotUpdate]
    public class MobileFormConfigEdit : AbstractBillPlugIn
    {
        #region 常量、属性、变量
        /// <summary>
        /// Form ids of the two field pickers: the first returns one FieldKey string, the second a
        /// list of keys; the F7 handler opens the list one.
        /// </summary>
        private static readonly string FIELD_FORMID = "BAS_MobileConfigFiledInfo";
        private static readonly string FIELDS_FORMID = "BAS_MobileConfigFiledsInfo";
        /// <summary>
        /// Keys of the configured-field entry and its columns; FISHEADFIELD marks rows whose field
        /// sits on the document head, and DeleteEntryFieldData keeps those rows.
        /// </summary>
        private const string FSEQ = "Seq";
        private const string FFIELDKey = "FFieldKey";
        private const string FFIELDNAME = "FFieldName";
        private const string FDATATYPE = "FFieldType";
        private const string FDATATYPENAME = "FFieldTypeName";
        private const string FLOCAL = "FLocal";
        private const string FISHEADFIELD = "FIsHeadField";
        private const string FBILL = "FBillType";
        private const string ENTRYKEY = "FMobileConfigEntity";
        private const string FENTRYMARKID = "FEntryMarkID";
        private const string FieldKey = "FieldKey";
        /// <summary>
        /// Set when the document changes and cleared after the follow-up detail-table change, so
        /// that change wipes every row instead of only the body-field rows.
        /// </summary>
        private bool isBillChanged = false;
        #endregion

        #region 枚举类型
        /// <summary>
        /// 字段类型
        /// </summary>
        public enum FieldDataType
        {
            /// <summary>
            /// 文本
            /// </summary>
            String,
            /// <summary>
            /// 日期
            /// </summary>
            DateTime,
            /// <summary>
            /// 整数
            /// </summary>
            Integer,
            /// <summary>
            /// 数字
            /// </summary>
            Number,
            /// <summary>
            /// 基础资料
            /// </summary>
            BaseData,
            /// <summary>
            /// 其它
            /// </summary>
            Other
        }
        #endregion

        #region 事件处理
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // The saved detail-table key is read before the combo is rebuilt, so it can be put
            // back as the selection instead of the first table.
            string entityKey = Convert.ToString(this.View.Model.DataObject[FENTRYMARKID]);
            if (this.View.Model.GetValue(FBILL) != null) //有单据类型值
            {
                BuildEntryCombo(entityKey);
            }
            else
            {
                BuildEntryCombo(true);
            }
            // Reset so that a later detail-table change by the user removes only body-field rows.
            this.isBillChanged = false;
        }

        /// <summary>
        /// Id of the chosen document type as a string, or an empty string when none is chosen;
        /// callers test it with IsNullOrWhiteSpace and pass it to the metadata service.
        /// </summary>
        private string BillTypeId
        {
            get
            {
                DynamicObject billType = this.View.Model.GetValue(FBILL) as DynamicObject;
                if (billType == null)
                {
                    return string.Empty;
                }
                return billType["Id"].ToString();
            }
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.FieldKey, FFIELDNAME))
            {
                // Without a document there is no metadata to list fields from, so an error is
                // shown and the picker is not opened.
                if (string.IsNullOrWhiteSpace(BillTypeId))
                {
                    View.ShowErrMessage(ResManager.LoadKDString("【单据】字段没有输入，请先选择需要配置的单据！", "002014030005251", SubSystemType.MOB), "");
                    return;
                }
                // Fields chosen in the picker are inserted starting at the clicked row.
                OpenFileFieldSelect(e.Row, true);
                base.BeforeF7Select(e);
            }
        }

        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, FENTRYMARKID))
            {
                base.BeforeUpdateValue(e);
                // The new value is not blocked; the message only tells what DataChanged will
                // remove once the key is set.
                if (this.View.Model.GetEntryRowCount(ENTRYKEY) > 0) //已经有已配置的字段记录
                {
                    if (this.isBillChanged)
                    {
                        View.ShowMessage(ResManager.LoadKDString("修改【单据】字段将删除所有已配置的字段记录！", "002014030005254", SubSystemType.MOB));
                    }
                    else
                    {
                        View.ShowMessage(ResManager.LoadKDString("修改【单据体】字段将删除已配置的位于单据体的字段记录！", "002014030005257", SubSystemType.MOB));
                    }
                }
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Compared in upper case, so the key checks here do not depend on how the field keys
            // are cased.
            switch (e.Field.Key.ToUpper())
            {
                case "FBILLTYPE":
                    isBillChanged = true;
                    if (!string.IsNullOrWhiteSpace(BillTypeId))
                    {
                        // Rebuilding the combo sets FENTRYMARKID, which runs the FENTRYMARKID case
                        // below while isBillChanged is still true.
                        BuildEntryCombo();
                    }
                    else
                    {
                        BuildEntryCombo(true);
                    }
                    // The new document's first detail table may have the key already set, so no
                    // detail-table change follows; the old document's rows are removed here then.
                    if (this.isBillChanged)
                    {
                        this.View.Model.DeleteEntryData(ENTRYKEY);
                        this.isBillChanged = false;
                    }
                    break;
                case "FENTRYMARKID":
                    // With the flag set, the change came from a new document, so every row goes;
                    // otherwise only rows of fields outside the head are removed, since head
                    // fields still belong to the same document.
                    if (this.View.Model.GetEntryRowCount(ENTRYKEY) > 0) //已经有已配置的字段记录
                    {
                        if (this.isBillChanged)
                        {
                            this.View.Model.DeleteEntryData(ENTRYKEY);
                        }
                        else
                        {
                            DeleteEntryFieldData();
                        }

                    }
                    this.isBillChanged = false;
                    break;
            }
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
            // At 31 rows or more the save is cancelled with an advice message; exactly 30 rows
            // still save.
            if (this.View.Model.GetEntryRowCount(ENTRYKEY) > 30)
            {
                View.ShowMessage(ResManager.LoadKDString("配置的字段超过30个，不便于移动端显示，请精简！", "002014030005260", SubSystemType.MOB), MessageBoxType.Advise);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 显示单据字段选择界面
        /// </summary>
        private void OpenFileFieldSelect(int rowCount)
        {
            // Both pickers get the document id and the current detail-table key as custom
            // parameters.
            string entityKey = Convert.ToString(this.View.Model.DataObject[FENTRYMARKID]);
            DynamicFormShowParameter param = new DynamicFormShowParameter();
            param.PageId = System.Guid.NewGuid().ToString();
            param.FormId = FIELD_FORMID;
            param.CustomParams.Add("FORMID", BillTypeId);
            param.CustomParams.Add("FENTRYMARKID", entityKey);
            param.Caption = ResManager.LoadKDString("单据字段列表", "002014030005263", SubSystemType.MOB);
            this.View.ShowForm(param, (result) =>
            {
                // The single picker's result is written into the given row without creating a new
                // one.
                GetSlectedFieldsResult(result, rowCount);
            });
        }

        private void OpenFileFieldSelect(int rowCount, bool isMutilSlect)
        {
            string entityKey = Convert.ToString(this.View.Model.DataObject[FENTRYMARKID]);
            DynamicFormShowParameter param = new DynamicFormShowParameter();
            param.PageId = System.Guid.NewGuid().ToString();
            param.FormId = FIELDS_FORMID;
            param.CustomParams.Add("FORMID", BillTypeId);
            param.CustomParams.Add("FENTRYMARKID", entityKey);
            param.Caption = ResManager.LoadKDString("单据字段列表", "002014030005263", SubSystemType.MOB);
            this.View.ShowForm(param, (result) =>
            {
                // The list picker's callback inserts new rows starting at rowCount.
                GetSlectedFieldsResult(result, rowCount, true);
            });
        }

        private void GetSlectedFieldsResult(FormResult result, int rowCount)
        {
            // A result that is not a JSONObject leaves the row untouched.
            if (result.ReturnData is JSONObject)
            {
                var data = result.ReturnData as JSONObject;
                var fieldKey = data.GetString(FieldKey);
                // The key is resolved in the chosen document's metadata; an unknown key leaves the
                // row as it is.
                var field = MetaDataServiceHelper.GetFormMetaData(this.Context, BillTypeId).BusinessInfo.GetField(fieldKey);
                if (field == null)
                {
                    return;
                }
                this.View.Model.SetValue(FFIELDKey, field.Key, rowCount);
                this.View.Model.SetValue(FFIELDNAME, field.Name.ToString(), rowCount);
                this.View.Model.SetValue(FDATATYPE, field.FieldType, rowCount);
                // FFieldType keeps the platform field type number, and FFieldTypeName keeps the
                // FieldDataType number mapped by GetDataTypeByFieldType.
                this.View.Model.SetValue(FDATATYPENAME, GetDataTypeByFieldType(field.FieldType), rowCount);
                this.View.Model.SetValue(FLOCAL, field.Entity.Name.ToString(), rowCount);
                // Head fields are flagged so that DeleteEntryFieldData keeps them when only the
                // detail table changes.
                if (field.Entity is HeadEntity)
                {
                    this.View.Model.SetValue(FISHEADFIELD, true, rowCount);
                }
                else
                {
                    this.View.Model.SetValue(FISHEADFIELD, false, rowCount);
                }
            }
        }

        private void GetSlectedFieldsResult(FormResult result, int rowCount, bool isMutilSelect)
        {
            if (result.ReturnData is JSONObject)
            {
                var data = result.ReturnData as JSONObject;
                // The keys are read as a List<string>, and each key that resolves becomes one new
                // row.
                var fieldKeys = data.Get(FieldKey) as List<string>;
                var entry = this.View.BusinessInfo.GetEntity(ENTRYKEY);
                foreach (var fieldKey in fieldKeys)
                {
                    // An unknown key is skipped before its row is created, and later keys are
                    // still added.
                    var field = MetaDataServiceHelper.GetFormMetaData(this.Context, BillTypeId).BusinessInfo.GetField(fieldKey);
                    if (field == null)
                    {
                        continue;
                    }
                    // A row is created at rowCount and filled, then rowCount moves on, so keys
                    // keep their order: starting at row 2 with keys A and B, A is written to row 2
                    // and B to row 3.
                    this.View.Model.CreateNewEntryRow(entry, rowCount);
                    this.View.Model.SetValue(FFIELDKey, field.Key, rowCount);
                    this.View.Model.SetValue(FFIELDNAME, field.Name.ToString(), rowCount);
                    this.View.Model.SetValue(FDATATYPE, field.FieldType, rowCount);
                    this.View.Model.SetValue(FDATATYPENAME, GetDataTypeByFieldType(field.FieldType), rowCount);
                    this.View.Model.SetValue(FLOCAL, field.Entity.Name.ToString(), rowCount);
                    if (field.Entity is HeadEntity)
                    {
                        this.View.Model.SetValue(FISHEADFIELD, true, rowCount);
                    }
                    else
                    {
                        this.View.Model.SetValue(FISHEADFIELD, false, rowCount);
                    }
                    rowCount++;
                }

            }
        }

        /// <summary>
        /// Maps a platform field type to a FieldDataType number: Integer gives 2, DateTime 1,
        /// Decimal 3, BaseData 4, and any other type falls back to String, 0, so Other is never
        /// returned. A decimal amount field thus stores 3.
        /// </summary>
        private int GetDataTypeByFieldType(int fieldType)
        {
            int dataType = 0;

            switch (fieldType)
            {
                case (int)Common.Entity.FieldType.Integer:
                    dataType = (int)FieldDataType.Integer;
                    break;
                case (int)Common.Entity.FieldType.DateTime:
                    dataType = (int)FieldDataType.DateTime;
                    break;
                case (int)Common.Entity.FieldType.Decimal:
                    dataType = (int)FieldDataType.Number;
                    break;
                case (int)Common.Entity.FieldType.BaseData:
                    dataType = (int)FieldDataType.BaseData;
                    break;
                default:
                    dataType = (int)FieldDataType.String;
                    break;
            }

            return dataType;
        }

        /// <summary>
        /// Lists the chosen document's detail tables, leaving out sub-entries, as combo items keyed
        /// by entity key and captioned by entity name, then selects the first.
        /// </summary>
        private void BuildEntryCombo()
        {
            List<EnumItem> items = new List<EnumItem>();
            var entitys = MetaDataServiceHelper.GetFormMetaData(this.Context, BillTypeId).BusinessInfo.Entrys;
            for (int i = 0; i < entitys.Count; i++)
            {
                if (entitys[i] is EntryEntity && entitys[i].EntityType != EntityType.EntityType_SubEntry)
                {
                    var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                    enumItem.EnumId = entitys[i].Key;
                    enumItem.Value = entitys[i].Key;
                    enumItem.Caption = entitys[i].Name;
                    items.Add(enumItem);
                }
            }
            var fieldEntry = this.View.GetControl<ComboFieldEditor>(FENTRYMARKID);
            // A document with no such tables gets one blank item and a blank selection, so the
            // combo never keeps the old document's items.
            if (items.Count > 0)
            {
                fieldEntry.SetComboItems(items);
                //由于动态表单的数据切换显示，这里就不再调用重新加载单据体数据避免原来配置的字段被自动清空
                //防止bug23959035
                this.View.Model.SetValue(FENTRYMARKID, items[0].Value);
            }
            else
            {
                var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                enumItem.EnumId = "";
                enumItem.Value = "";
                enumItem.Caption = new LocaleValue("", base.Context.UserLocale.LCID);
                items.Add(enumItem);

                fieldEntry.SetComboItems(items);
                //由于动态表单的数据切换显示，这里就不再调用重新加载单据体数据避免原来配置的字段被自动清空
                //防止bug23959035
                this.View.Model.SetValue(FENTRYMARKID, items[0].Value);
            }
        }

        /// <summary>
        /// Used when no document is chosen: the combo gets one blank item, and the detail-table key
        /// is set blank.
        /// </summary>
        private void BuildEntryCombo(bool isDefault)
        {
            List<EnumItem> items = new List<EnumItem>();
            var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
            enumItem.EnumId = "";
            enumItem.Value = "";
            enumItem.Caption = new LocaleValue("", base.Context.UserLocale.LCID);
            items.Add(enumItem);

            var fieldEntry = this.View.GetControl<ComboFieldEditor>(FENTRYMARKID);
            fieldEntry.SetComboItems(items);
            //由于动态表单的数据切换显示，这里就不再调用重新加载单据体数据避免原来配置的字段被自动清空
            //防止bug23959035
            this.View.Model.SetValue(FENTRYMARKID, "");
        }

        /// <summary>
        /// Like the parameterless version, but it restores a saved key instead of selecting the
        /// first table, and it adds no blank item when the document has no detail tables.
        /// </summary>
        private void BuildEntryCombo(string defaultValue)
        {
            List<EnumItem> items = new List<EnumItem>();
            var entitys = MetaDataServiceHelper.GetFormMetaData(this.Context, BillTypeId).BusinessInfo.Entrys;
            for (int i = 0; i < entitys.Count; i++)
            {
                if (entitys[i] is EntryEntity && entitys[i].EntityType != EntityType.EntityType_SubEntry)
                {
                    var enumItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                    enumItem.EnumId = entitys[i].Key;
                    enumItem.Value = entitys[i].Key;
                    enumItem.Caption = entitys[i].Name;
                    items.Add(enumItem);
                }
            }
            var fieldEntry = this.View.GetControl<ComboFieldEditor>(FENTRYMARKID);
            fieldEntry.SetComboItems(items);
            //由于动态表单的数据切换显示，这里就不再调用重新加载单据体数据避免原来配置的字段被自动清空
            //防止bug23959035
            this.View.Model.SetValue(FENTRYMARKID, defaultValue);
        }

        /// <summary>
        /// Removes every row whose head flag is false, keeping the head-field rows in their order.
        /// </summary>
        private void DeleteEntryFieldData()
        {
            var rowCount = this.View.Model.GetEntryRowCount(ENTRYKEY);
            int i = 0;
            bool isHead = false;

            // After a delete the next row shifts into index i, so i only advances past kept rows:
            // for rows head, body, body, head, i stays at 1 through two deletes, and the loop ends
            // with the two head rows.
            while (i < rowCount)
            {
                isHead = Convert.ToBoolean(this.View.Model.GetValue(FISHEADFIELD, i));
                if (!isHead)
                {
                    this.View.Model.DeleteEntryRow(ENTRYKEY, i);
                    rowCount--;
                }
                else
                {
                    i++;
                }
            }
        }

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            base.EntryBarItemClick(e);
            // Index of the focused row, read before the button is handled and passed to the move
            // methods.
            int row = this.View.Model.GetEntryCurrentRowIndex(ENTRYKEY);
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "TBBUTTON_UP":
                    MoveUpFileFieldEntity(row);
                    break;
                case "TBBUTTON_DOWN":
                    MoveDownFileFieldEntity(row);
                    break;
                case "TBBUTTON_DELETE":
                    // The delete button clears every configured row, not only the focused one.
                    this.View.Model.DeleteEntryData(ENTRYKEY);
                    break;
                default:
                    break;
            }
        }

        private void MoveUpFileFieldEntity(int row)
        {
            // The first row, or no focused row at -1, cannot move up.
            if (row <= 0) //移到开始不可以在移
            {
                return;
            }
            var entity = GetDynamicObjects(ENTRYKEY);
            if (entity == null || entity.Count <= 0)
            {
                return;
            }
            // Seq values are swapped along with positions: a row at index 2 with Seq 3 takes Seq 2
            // and moves to index 1, while its neighbour takes Seq 3.
            entity[row][FSEQ] = Convert.ToInt32(entity[row][FSEQ]) - 1;
            entity[row - 1][FSEQ] = Convert.ToInt32(entity[row - 1][FSEQ]) + 1;
            var rowData = entity[row];
            entity.RemoveAt(row);
            entity.Insert(row - 1, rowData);
            // The collection was changed directly, so the model is marked changed and the grid
            // refreshed to show the new order. Focus then follows the moved row.
            this.View.Model.DataChanged = true;
            this.View.UpdateView(ENTRYKEY);
            this.View.GetControl<EntryGrid>(ENTRYKEY).SetFocusRowIndex(row - 1);
        }

        private void MoveDownFileFieldEntity(int row)
        {
            var entity = GetDynamicObjects(ENTRYKEY);
            // Nothing moves when the grid is empty or the focused row is already last.
            if (entity == null || entity.Count <= 0
                        || row >= (entity.Count - 1)) //移到最后不用移
            {
                return;
            }
            entity[row][FSEQ] = Convert.ToInt32(entity[row][FSEQ]) + 1;
            entity[row + 1][FSEQ] = Convert.ToInt32(entity[row + 1][FSEQ]) - 1;
            var rowData = entity[row];
            entity.RemoveAt(row);
            entity.Insert(row + 1, rowData);
            // Marked changed and refreshed for the same reason as in MoveUpFileFieldEntity, and
            // focus follows the row down.
            this.View.Model.DataChanged = true;
            this.View.UpdateView(ENTRYKEY);
            this.View.GetControl<EntryGrid>(ENTRYKEY).SetFocusRowIndex(row + 1);
        }

        /// <summary>
        /// Returns the model's row collection for the given entity, which the move methods reorder
        /// in place.
        /// </summary>
        private DynamicObjectCollection GetDynamicObjects(string entityKey)
        {
            var entity = this.View.BusinessInfo.GetEntity(entityKey);
            return this.View.Model.GetEntityDataObject(entity);
        }
        #endregion
    }
}
