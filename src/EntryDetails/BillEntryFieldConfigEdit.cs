/*
 * A bill plug-in that configures which fields of a chosen document appear on mobile. The user
 * picks a document in FObjectTypeID and one of its line tables in the FBillFEntryKey combo, then
 * adds field rows to FMobileConfigEntity. Picking a document loads its metadata into _businessInfo
 * and fills the combo, unless a saved configuration for that document exists, in which case that
 * configuration is opened instead. Changing the document or the line table deletes rows, steered
 * by isBillChanged. Rows can be reordered with toolbar buttons, and saving is refused above 50
 * rows.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.DataEntity.ElementExtend;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.EntryDetails
{
    /// <summary>
    /// 移动单据分录字段设置插件
    /// </summary>
    [Description("移动单据分录字段设置插件")]
    public class BillEntryFieldConfigEdit : AbstractBillPlugIn
    {
        /// <summary>
        /// Property keys of the field rows (Seq, field key, field name) and of the header fields
        /// (document reference, line-table combo).
        /// </summary>
        private const string FSEQ = "Seq";
        private const string FFIELDKey = "FFieldKey";
        private const string FFIELDNAME = "FFieldName";
        private const string FOBJECTTYPEID = "FObjectTypeID";
        private const string FBILLFENTRYKEY="FBillFEntryKey";

        /// <summary>
        /// FieldKey is the name under which the field-list dialog returns its selected keys.
        /// </summary>
        private const string ENTRYKEY = "FMobileConfigEntity";
        private const string FieldKey="FieldKey";
        /// <summary>
        /// Metadata of the chosen document, loaded on demand by InitBusinessInfo. It resolves row
        /// field keys to fields, which gives their names and tells header fields from line fields.
        /// </summary>
        private BusinessInfo _businessInfo;
        /// <summary>
        /// Set when the document field changes and cleared once the entry-key change has been
        /// handled (or the key stayed the same), so that change can tell a document switch from a
        /// switch of line table alone.
        /// </summary>
        private bool isBillChanged = false;
        /// <summary>
        /// Form id of the field-list dialog opened for the field-name column.
        /// </summary>
        private static readonly string FIELDS_FORMID = "BAS_MobileConfigFiledsInfo";

        /// <summary>
        /// Numeric codes for kinds of field data, with explicit values 0 to 5.
        /// </summary>
        public enum FieldDataType:int
        {
            String=0,
            DateTime=1,
            Integer=2,
            Number=3,
            BaseData=4,
            Other=5
        }

        /// <summary>
        /// The combo items are rebuilt after every bind. With a document chosen, the stored
        /// line-table key is put back; with none, the combo gets one blank item and the value is
        /// set to blank.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            //单据分录标识
            string entryMark = Convert.ToString(this.View.Model.DataObject[FBILLFENTRYKEY]);
            if (View.Model.GetValue (FOBJECTTYPEID) != null)
            {
                //初始化分录标识下拉框，界面flex布局下，当单据隐藏时，下拉框值会丢失，所以需要绑数据后设值
                BuildEntryCombo(entryMark);
            }
            else
            {
                BuildEntryCombo(true);
            }
            // Resetting here keeps the binding-time combo setup from counting as a document switch
            // in later change handling.
            this.isBillChanged = false;
            //设置字段名称，因为可以切换东道，会出现当前界面已缓存字段名称，要适时对应用户预期设置字段名称
            if (!string.IsNullOrWhiteSpace(this.BillTypeId))
            {
                SetFieldNames();
            }
        }

        /// <summary>
        /// For the field-name column the lookup is replaced by the plug-in's own field-list dialog.
        /// Without a document, only a notice is shown, and the base handler is not called.
        /// </summary>
        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            //单据分录标识			
            if (StringUtils.EqualsIgnoreCase(e.FieldKey,FFIELDNAME))
            {
                if (string.IsNullOrWhiteSpace(this.BillTypeId))
                {
                    View.ShowErrMessage(ResManager.LoadKDString("【单据】字段没有输入，请先选择需要配置的单据！", "002014030005251", SubSystemType.MOBILE), "", MessageBoxType.Notice);
                    return;
                }
                else
                {
                    // e.Row is passed along so the selected fields are inserted starting at the
                    // clicked row.
                    OpenFileFieldSelect(e.Row,true);
                    base.BeforeF7Select(e);
                }
            }
        }

        /// <summary>
        /// Only warns before the line-table key changes; nothing is cancelled here, and the rows
        /// are deleted later in DataChanged. The message depends on isBillChanged: either every row
        /// will go, or the line-table rows will.
        /// </summary>
        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            //单据分录标识字段改变，原配置的字段会无效，所以要先清除
            if (StringUtils.EqualsIgnoreCase(e.Key, FBILLFENTRYKEY))
            {
                base.BeforeUpdateValue(e);
                // No warning when there are no rows to lose.
                if (this.Model.GetEntryRowCount(ENTRYKEY) > 0)
                {
                    if (this.isBillChanged)
                    {
                        View.ShowMessage(ResManager.LoadKDString("修改【单据】字段将删除所有已配置的字段记录！", "002014030005254", SubSystemType.MOBILE), MessageBoxType.Notice);
                    }
                    else
                    {
                        View.ShowMessage(ResManager.LoadKDString("修改【单据体】字段将删除已配置的位于单据体的字段记录！", "002014030005257", SubSystemType.MOBILE), MessageBoxType.Notice);
                    }
                }
            }
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.BeforeSave(e);
            //明细限制最大50个
            int count = this.Model.GetEntryRowCount(ENTRYKEY);
            // Exactly 50 rows still saves; 51 or more cancels the save with an advisory message.
            if (count > 50)
            {
                View.ShowMessage(ResManager.LoadKDString("配置的字段超过50个，不便于移动端显示，请精简！", "002014030005260", SubSystemType.MOBILE),MessageBoxType.Advise);
                e.Cancel = true;
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            switch (e.Field.Key.ToUpper())
            {
                // Document changed: the flag is raised first so that a line-table change caused by
                // BuildEntryCombo deletes every row.
                case "FOBJECTTYPEID":
                    this.isBillChanged = true;
                    if (!string.IsNullOrWhiteSpace(this.BillTypeId))
                    {
                        //查看是否存在单据配置
                        if (IsShowExistsConfig())
                        {
                            // An existing configuration is opened instead. Returning here leaves
                            // the combo, the rows and the raised flag untouched.
                            return;
                        }
                        // Metadata must be loaded before the combo is filled. Setting the first
                        // line-table key in the combo may cause the entry-key change that clears
                        // the flag.
                        InitBusinessInfo();
                        BuildEntryCombo();
                    }
                    else
                    {
                        // Document cleared: the combo is left with one blank item.
                        BuildEntryCombo(true);
                    }
                    // The new document's first line table may have the key already set, so no
                    // entry-key change follows; the old document's rows are removed here then.
                    if (this.isBillChanged)
                    {
                        this.Model.DeleteEntryData(ENTRYKEY);
                        this.isBillChanged = false;
                    }
                    break;
                // With the flag still raised, this change follows a document switch and every row
                // goes. Otherwise only rows that are not header fields are removed.
                case "FBILLFENTRYKEY":
                    //只有当单据清除时才需要删除单据分录
                    if (this.Model.GetEntryRowCount(ENTRYKEY) > 0)
                    {
                        if (this.isBillChanged)
                        {
                            this.Model.DeleteEntryData(ENTRYKEY);
                        }
                        else
                        {
                            this.DeleteEntryFieldData();
                        }
                    }
                    this.isBillChanged = false;
                    break;
            }
        }
        /// <summary>
        /// 当前单据标识
        /// </summary>
        private string BillTypeId
        {
            // Returns the Id of the referenced document object as a string, or an empty string
            // when none is chosen. Callers test it with IsNullOrWhiteSpace.
            get
            {
                DynamicObject objectType = this.View.Model.GetValue(FOBJECTTYPEID) as DynamicObject;
                if (objectType == null)
                {
                    return string.Empty;
                }
                return objectType["Id"].ToString();
            }
        }

        /// <summary>
        /// 检查是否存在单据配置
        /// </summary>
        /// <returns></returns>
        private bool IsShowExistsConfig()
        {
            string strBillId = this.BillTypeId;
            // Only FId is selected, so objs[0][0] below is that id.
            List<SelectorItemInfo> selector = new List<SelectorItemInfo>()
            {
                new SelectorItemInfo("FId")
            };
            OQLFilter filter = new OQLFilter
            {
                new OQLFilterHeadEntityItem
                {
                    // Quotes in the id are doubled inside the SQL literal, so O'X becomes 'O''X'.
                    FilterString="FObjectTypeID = '"+strBillId.Replace("'", "''")+"'"
                }
            };
            var objs = BusinessDataServiceHelper.Load(base.Context, "MOB_BillEntryFieldConfig", selector, filter);
            if (objs != null && objs.Length > 0)
            {
                // If several configurations match, the first loaded record is opened in a
                // container under the parent page with a new page id.
                string pkey = objs[0][0].ToString();
                var showParam = new Core.Bill.BillShowParameter();
                showParam.ParentPageId = View.ParentFormView.PageId;
                showParam.PageId = System.Guid.NewGuid().ToString();
                showParam.FormId = "MOB_BillEntryFieldConfig";
                showParam.PKey = pkey;
                showParam.OpenStyle.ShowType = ShowType.InContainer;
                this.View.ShowForm(showParam);
                return true;
            }
            return false;
        }

        private void InitBusinessInfo()
        {
            if (!string.IsNullOrWhiteSpace(this.BillTypeId))
            {
                // Reloads only when nothing is cached or the cached form id differs from the
                // chosen document, compared ignoring case.
                if (this._businessInfo == null ||
                    !StringUtils.EqualsIgnoreCase(this.BillTypeId, this._businessInfo.GetForm().Id))
                {
                    this._businessInfo=(MetaDataServiceHelper.Load(base.Context, this.BillTypeId, true) as FormMetadata).BusinessInfo;
                }
            }
        }

        private void OpenFileFieldSelect(int rowCount, bool isMutilSlect)
        {
            // The dialog receives the document id and the current line-table key through its
            // custom parameters, so it can list that document's fields.
            string businessKey = Convert.ToString(this.View.Model.DataObject[FBILLFENTRYKEY]);
            string isShowEntity = "false";
            DynamicFormShowParameter para = new DynamicFormShowParameter();
            para.PageId = Guid.NewGuid().ToString();
            para.FormId = FIELDS_FORMID;
            //dymObject类型
            para.CustomParams.Add("FORMID", this.BillTypeId);
            //分录
            para.CustomParams.Add("FENTRYMARKID", businessKey);
            //是否显示表标识列
            para.CustomParams.Add("SHOWENTITY", isShowEntity);
            //不显示分录标识
            para.CustomParams.Add("SHOWFSEQ", "false");
            para.Caption = ResManager.LoadKDString("单据字段列表","002014030005263",SubSystemType.MOBILE);
            // The callback runs when the dialog closes, and the starting row is captured from the
            // F7 event.
            this.View.ShowForm(para, (result) =>
            {
                GetSlectedFieldsResult(result, rowCount, true);
            });
        }

        /// <summary>
        /// Expects a JSONObject whose FieldKey entry is a List&lt;string&gt;. Keys that
        /// _businessInfo cannot resolve are skipped. Each resolved key gets a new row at rowCount,
        /// which pushes existing rows down, and rowCount then moves on so selection order is kept.
        /// Example: starting at row 2 with keys A and B, A lands on row 2, B on row 3, and the old
        /// row 2 moves to row 4.
        /// </summary>
        private void GetSlectedFieldsResult(FormResult result, int rowCount, bool isMutilSelect)
        {
            var jsonData = result.ReturnData as JSONObject;
            if (jsonData != null)
            {
                var fieldKeyList= jsonData.Get(FieldKey) as List<string>;
                var entryEntity = this.View.BusinessInfo.GetEntity(ENTRYKEY);
                foreach (var fieldKey in fieldKeyList)
                {					
                    var field = this._businessInfo.GetField(fieldKey);
                    if (field==null)
                    {
                        continue;
                    }
					//新建行，将原行挤下去
                    this.View.Model.CreateNewEntryRow(entryEntity, rowCount);
                    this.View.Model.SetValue(FFIELDKey, field.Key, rowCount);
                    // The shown name is "line table name.field name", the same format
                    // SetFieldNames uses.
                    this.View.Model.SetValue(FFIELDNAME, $"{field.Entity.Name}.{field.Name}", rowCount);
                    rowCount++;
                }
            }
        }

        /// <summary>
        /// Selects the first line table. FillEntryMarkList always returns at least one item, so
        /// index 0 exists.
        /// </summary>
        private void BuildEntryCombo()
        {
            //当为单据时
            var enumItems = FillEntryMarkList();
            this.View.Model.SetValue(FBILLFENTRYKEY, enumItems[0].Value);
        }
        /// <summary>
        /// Builds a combo with one blank item and clears the value.
        /// </summary>
        private void BuildEntryCombo(bool isDefault)
        {
            FillEntryMarkList(true);
            this.View.Model.SetValue(FBILLFENTRYKEY, "");
        }

        /// <summary>
        /// Lists the current document's line tables and selects the given key.
        /// </summary>
        private void BuildEntryCombo(string dfaultValue)
        {
            FillEntryMarkList();
            this.View.Model.SetValue(FBILLFENTRYKEY, dfaultValue);
        }

        /// <summary>
        /// 初始化分录标识下拉框
        /// </summary>
        /// <param name="createEmptyList">是否返回全为空值的下拉框</param>
        private List<EnumItem> FillEntryMarkList(bool createEmptyList = false)
        {
            // Reads the cached metadata of the current document. It keeps entry entities that are
            // neither sub-entries nor text tables. Each item uses the table key as its id and
            // value, and the table name as its caption. When nothing qualifies, or an empty list
            // is requested, one blank item is used. The list is pushed to the combo control and
            // returned.
            List<EnumItem> itemList = new List<EnumItem>();
            if(!createEmptyList)
            {
                IEnumerable<Entity> entryMarkList = from entry in FormMetaDataCache.GetCachedFormMetaData(base.Context, this.BillTypeId).BusinessInfo.Entrys
                                            where entry is EntryEntity
                                                   && !(entry is SubEntryEntity)
                                                   && entry.EntityType != EntityType.EntityText //量大极易导致卡住，先不支持单据文本分录标识
                                                   select entry;

                foreach (Entity enty in entryMarkList)
                {
                    EntryEntity entryEntity = (enty as EntryEntity);
                    EnumItem emItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType));
                    emItem.EnumId = entryEntity.Key;
                    emItem.Value = entryEntity.Key;
                    emItem.Caption = entryEntity.Name;
                    itemList.Add(emItem);
                }
            }
            if(itemList.Count <=0 )
            {
                // The blank caption is created for the user's locale.
                EnumItem emItem = new EnumItem(new DynamicObject(EnumItem.EnumItemType)) { EnumId = "", Value = "", Caption = new LocaleValue("", base.Context.UserLocale.LCID) };
                itemList.Add(emItem);
            }

            ComboFieldEditor entryKeyCombo = this.View.GetControl<ComboFieldEditor>(FBILLFENTRYKEY);
            entryKeyCombo.SetComboItems(itemList);
            return itemList;
        }

        /// <summary>
        /// 删除单据分录，因为字段可能会改变，原单据分录配置可能毫无意义
        /// </summary>
        private void DeleteEntryFieldData()
        {
            // A row stays only if its key resolves in _businessInfo to a field of the header
            // entity. Rows with blank or unknown keys are deleted as well.
            int rowCount = this.Model.GetEntryRowCount(ENTRYKEY);
            // Rows of header fields stay. The rows are walked from the last, so a deletion moves
            // no row that is still to be looked at.
            for (int i = rowCount - 1; i >= 0; i--)
            {
                var fld = this._businessInfo.GetField(Convert.ToString(this.Model.GetValue(FFIELDKey, i)));
                if (fld == null || !(fld.Entity is HeadEntity))
                {
                    this.Model.DeleteEntryRow(ENTRYKEY, i);
                }
            }
        }
		
		#region  重明细按钮事件
        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            base.EntryBarItemClick(e);
            // The row index is read before the switch, and the button keys are compared in upper
            // case.
            int currentRow = this.View.Model.GetEntryCurrentRowIndex(ENTRYKEY);
            string barItemKey = e.BarItemKey.ToUpperInvariant();
            if (barItemKey != null)
            {
                switch (barItemKey)
                {
                    case "TBBUTTON_UP":
                        this.MoveUpFileFieldEntity(currentRow);
                        return;
                    case "TBBUTTON_DOWN":
                        this.MoveDownFileFieldEntity(currentRow);
                        return;
                    default:
                        return;
                }
            }
        }
        /// <summary>
        /// 向上移动一行
        /// </summary>
        /// <param name="row"></param>
        private void MoveUpFileFieldEntity(int row)
        {
            // Row 0 cannot move up. Example: row 3 with Seq 4 and row 2 with Seq 3 swap to Seq 3
            // and 4, then row 3's object is moved to index 2.
            if (row <= 0)
            {
                return;
            }
            DynamicObjectCollection dy = GetDynamicObjects(ENTRYKEY);
            if (dy == null || dy.Count <= 0)
            {
                return;
            }
            dy[row][FSEQ] = Convert.ToInt32(dy[row][FSEQ]) - 1;
            dy[row-1][FSEQ] = Convert.ToInt32(dy[row - 1][FSEQ])+1;
            DynamicObject dynOne = dy[row];
            dy.RemoveAt(row);
            dy.Insert(row - 1, dynOne);
            // The rows were changed on the collection itself rather than through SetValue, so the
            // model is marked changed and the grid is refreshed by hand. Focus then follows the
            // moved row.
            this.Model.DataChanged = true;
            this.View.UpdateView(ENTRYKEY);
            this.View.GetControl<EntryGrid>(ENTRYKEY)
               .SetFocusRowIndex(row - 1);
        }
        /// <summary>
        /// 向下移动一行
        /// </summary>
        /// <param name="row"></param>
        private void MoveDownFileFieldEntity(int row)
        {
            DynamicObjectCollection dy = GetDynamicObjects(ENTRYKEY);
            if (dy == null || dy.Count <= 0)
            {
                return;
            }
            //只有一行或最后一行则直接返回
            if (row >= dy.Count - 1)
            {
                return;
            }
            dy[row][FSEQ] = Convert.ToInt32(dy[row][FSEQ]) + 1;
            dy[row+1][FSEQ] = Convert.ToInt32(dy[row + 1][FSEQ]) -1;
            DynamicObject dynOne = dy[row];
            dy.RemoveAt(row);
            dy.Insert(row+1, dynOne);

            this.Model.DataChanged = true;
            this.View.UpdateView(ENTRYKEY);
            this.View.GetControl<EntryGrid>(ENTRYKEY)
                .SetFocusRowIndex(row + 1);
        }
#endregion

        /// <summary>
        /// 获取单据体行
        /// </summary>
        /// <param name="entityKey"></param>
        /// <returns></returns>
        private DynamicObjectCollection GetDynamicObjects(string entityKey)
        {
            // Returns the live row collection of the entity in this view, so changes to it affect
            // the model's data.
            Entity entity = this.View.BusinessInfo.GetEntity(entityKey);
            return this.Model.GetEntityDataObject(entity);
        }

        /// <summary>
        /// Rewrites every row's name from the current document metadata. Rows whose keys are blank
        /// or cannot be resolved keep their stored names.
        /// </summary>
        private void SetFieldNames()
        {
            //初始化业务对象
            this.InitBusinessInfo();
            if (this._businessInfo!=null)
            {
                int rowCount = this.Model.GetEntryRowCount(ENTRYKEY);
                for (int i = 0; i < rowCount; i++)
                {
                    var fieldKey = Convert.ToString(this.Model.GetValue(FFIELDKey, i));
                    if (!string.IsNullOrWhiteSpace(fieldKey))
                    {
                        var fld = this._businessInfo.GetField(fieldKey);
                        if (fld != null)
                        {
                            this.Model.SetValue(FFIELDNAME, $"{fld.Entity.Name}.{fld.Name}", i);
                        }
                    }
                }
            }
        }
    }
}
