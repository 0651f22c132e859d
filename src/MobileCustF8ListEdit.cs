/*
 * Edits the mapping between desktop base-data types and mobile list types as a grid of rows. It
 * loads the non-system mappings on bind and writes changes back through MobileServiceHelper when
 * FSave is clicked. Each row carries a status: 0 for loaded and unchanged, 1 for created in this
 * session, 2 for edited. The new-row, change and value handlers set that status, and SaveData
 * sends only rows whose status is not 0. Deleted rows that already exist in storage are queued in
 * _deletedIds and sent with the same save. Value handlers clear a previous default when another
 * row of the same desktop type becomes default, and saving also checks pair uniqueness and that
 * each desktop type has a default.
 */
using Kingdee.BOS.Business.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 移动端基础资料映射列表编辑插件
    /// </summary>
    public class MobileCustF8ListEdit : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Key of the grid entity that holds the mapping rows; used for row counts, row creation,
        /// view refresh and reading the row collection.
        /// </summary>
        private const string C_ENTITY_KEY = "FEntity";
        /// <summary>
        /// IDs of rows removed from the grid that already exist in storage (status other than 1).
        /// SaveData sends them as deletions and clears the list only after a successful save, so
        /// after a failed save they are sent again next time.
        /// </summary>
        private List<string> _deletedIds = new List<string>();

        /// <summary>
        /// Property names of the desktop and mobile type fields and of each field's number
        /// property, read from metadata in OnInitialize. The validation code indexes row objects
        /// with these names, so they must be set before any row is checked.
        /// </summary>
        private string _pcBDFieldName;
        private string _pcBDNumberName;
        private string _mobBDFieldName;
        private string _mobBDNumberName;

        #region 插件事件实现
        /// <summary>
        /// 打开界面时初始化
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(Core.DynamicForm.PlugIn.Args.InitializeEventArgs e)
        {
            base.OnInitialize(e);

            var pcField = this.View.BusinessInfo.GetField("FObjectTypeId") as BaseDataField;
            var mobField = this.View.BusinessInfo.GetField("FMobileObjectTypeId") as BaseDataField;

            _pcBDFieldName = pcField.PropertyName;
            _mobBDFieldName = mobField.PropertyName;

            // The number property is what FieldRepeatValidate, DefaultItemValidate and
            // BeforeUpdateValue compare, so two rows point to the same type when their numbers are
            // equal.
            _pcBDNumberName = pcField.NumberProperty.PropertyName;
            _mobBDNumberName = mobField.NumberProperty.PropertyName;
        }

        /// <summary>
        /// 绑定完数据触发
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Only rows with FIsSys=0 are requested, so rows marked as system are not loaded into
            // the grid.
            var listFilter = OQLFilter.CreateHeadEntityFilter("FIsSys=0");
            var dyns = MobileServiceHelper.GetCustF8List(this.Context, listFilter);
            // The grid starts empty, so the row created on each pass has index i. That is why i is
            // used as the row index in the SetValue calls. Loading is not an edit: no DataChanged.
            this.Model.BeginIniti();
            for (int i = 0; i < dyns.Count; i++)
            {
                this.Model.CreateNewEntryRow(C_ENTITY_KEY);
                Model.SetValue("FID", dyns[i]["FID"], i);
                // Reference fields are filled by number, so the stored values in FOBJECTTYPEID,
                // FMOBILEOBJECTTYPEID and FMODIFIERID are looked up as base-data numbers.
                Model.SetItemValueByNumber("FObjectTypeId", dyns[i]["FOBJECTTYPEID"].ToString(), i);
                Model.SetItemValueByNumber("FMobileObjectTypeId", dyns[i]["FMOBILEOBJECTTYPEID"].ToString(), i);
                Model.SetItemValueByNumber("FModifierId", dyns[i]["FMODIFIERID"].ToString(), i);
                Model.SetValue("FModifyDate", dyns[i]["FMODIFYDATE"].ToString(), i);
                // Loaded rows are marked unchanged so SaveData skips them until they are edited;
                // this also replaces any status the row got when it was created.
                Model.SetValue("FStatus", 0, i);
                Model.SetValue("FClassName", dyns[i]["FCLASSNAME"], i);
                Model.SetValue("FIsDefault", dyns[i]["FISDEFAULT"], i);
                Model.SetValue("FIsSys", dyns[i]["FISSYS"], i);

            }
            this.Model.EndIniti();
            // Redraws the grid once with all the loaded rows.
            this.View.UpdateView(C_ENTITY_KEY);
        }

        /// <summary>
        /// 点击菜单时触发
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            base.BarItemClick(e);
            // Only the FSave item is handled; other items get the base behaviour only.
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "FSave"))
            {
                SaveData();
            }
        }

        /// <summary>
        /// 数据属性变化前逻辑控制
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            base.BeforeUpdateValue(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FIsDefault") || StringUtils.EqualsIgnoreCase(e.Key, "FObjectTypeId"))
            {
                // bSelected and bdItem describe the edited row as it will be after the change:
                // either the new flag with the current type, or the current flag with the new
                // type.
                bool bSelected = false;
                DynamicObject bdItem = null;

                if (StringUtils.EqualsIgnoreCase(e.Key, "FIsDefault"))
                {
                    bSelected = Convert.ToBoolean(e.Value);
                    bdItem = Model.GetValue("FObjectTypeId", e.Row) as DynamicObject;
                }
                else
                {
                    bSelected = Convert.ToBoolean(Model.GetValue("FIsDefault", e.Row));
                    bdItem = (DynamicObject)e.Value;
                }
                // Clearing the desktop type (null value) needs no default check.
                if (bdItem != null)
                {
                    int iRowCount = Model.GetEntryRowCount(C_ENTITY_KEY);
                    int iTargetIndex = -1;
                    // Rows with no desktop type are skipped; the rows after them are still checked.
                    for (int i = 0; i < iRowCount; i++)
                    {
                        DynamicObject bdItemInner = Model.GetValue("FObjectTypeId", i) as DynamicObject;
                        if (bdItemInner == null)
                        {
                            continue;
                        }
                        bool bIsDefault = Convert.ToBoolean(Model.GetValue("FIsDefault", i));
                        // Looks for the first other row with the same desktop type number whose
                        // default flag is set; the edited row itself is excluded by e.Row.
                        if (bdItemInner[_pcBDNumberName].Equals(bdItem[_pcBDNumberName]) && i != e.Row)
                        {
                            if (bIsDefault)
                            {
                                iTargetIndex = i;
                                break;
                            }
                        }
                    }

                    // Example: rows 0 and 1 are both type A, and row 0 is default. Ticking default
                    // on row 1 finds iTargetIndex 0, so row 0's flag is cleared here and row 1
                    // keeps the new value. The clearing runs inside BeginIniti, so the status is
                    // set by hand: 2, unless the row is new (1).
                    if (bSelected && iTargetIndex > -1)
                    {
                        this.Model.BeginIniti();
                        this.Model.SetValue("FIsDefault", false, iTargetIndex);
                        string sStatus = Model.GetValue("FStatus", iTargetIndex).ToString();
                        if (sStatus != "1")
                        {
                            Model.SetValue("FStatus", 2, iTargetIndex);
                        }
                        this.Model.EndIniti();
                        this.View.UpdateView("FIsDefault", iTargetIndex);
                        return;
                    }
                    else if (!bSelected && iTargetIndex == -1 && StringUtils.EqualsIgnoreCase(e.Key, "FIsDefault"))
                    {
                        e.Cancel = true;
                    }

                }
            }
        }


        public override void BeforeDeleteRow(BeforeDeleteRowEventArgs e)
        {
            // FIsSys is read as a string; only the value "1" blocks the deletion and shows the
            // error.
            string bIsSys = Model.GetValue("FIsSys", e.Row) as string;
            if (bIsSys == "1")
            {
                e.Cancel = true;
                View.ShowErrMessage(ResManager.LoadKDString("无法删除系统数据！", "00214066000004617", SubSystemType.MOB), "");
                return;
            }
        }

        /// <summary>
        /// 删除第某行后触发
        /// </summary>
        /// <param name="e"></param>
        public override void AfterDeleteRow(AfterDeleteRowEventArgs e)
        {
            base.AfterDeleteRow(e);
            // Queues the removed row's ID for deletion unless the row was created in this session.
            DeleteRow(e.DataEntity);
        }
        /// <summary>
        /// 在执行完 新增一行 后触发。
        /// </summary>
        /// <param name="e"></param>
        public override void AfterCreateNewEntryRow(CreateNewEntryEventArgs e)
        {
            base.AfterCreateNewEntryRow(e);
            // New rows get a fresh GUID as ID and status 1, so they are inserted on save and, if
            // deleted before saving, are not sent as deletions.
            this.Model.SetValue("FID", Guid.NewGuid().ToString(), e.Row);
            this.Model.SetValue("FStatus", 1, e.Row);
            this.Model.SetValue("FIsDefault", false, e.Row);
            this.Model.SetValue("FIsSys", false, e.Row);
        }

        /// <summary>
        /// 数据变化后
        /// </summary>
        /// <param name="e"></param>
        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);

            // Re-runs the uniqueness check over all rows after either type changes, so a duplicate
            // pair is reported at once; the result is not used here and the change is kept.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FObjectTypeId") || StringUtils.EqualsIgnoreCase(e.Field.Key, "FMobileObjectTypeId"))
            {
                var dyns = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity(C_ENTITY_KEY));
                FieldRepeatValidate(dyns);
            }

            // Any edit marks the row as modified (2) unless it is new (1), which must stay 1 so it
            // is still inserted.
            string sStatus = Model.GetValue("FStatus", e.Row).ToString();
            if (sStatus != "1")
            {
                Model.SetValue("FStatus", 2, e.Row);
            }
        }
        #endregion

        #region 逻辑实现

        /// <summary>
        /// 保存映射数据
        /// </summary>
        private void SaveData()
        {
            // Order matters: rows without a desktop type are dropped, and queued for deletion if
            // stored, before validation. This is because DefaultItemValidate groups by that type
            // and indexes into it.
            var dyns = this.Model.GetEntityDataObject(View.BusinessInfo.GetEntity(C_ENTITY_KEY));

            //重复性校验一下
            RemoveEmptyRow(dyns);
            if (!DataValidate(dyns))
            {
                return;
            }

            // Only new (1) or modified (2) rows are sent; they are stamped with the current user
            // and local time just before saving.
            var dynsToSave = dyns.Where(dyn => !dyn["Status"].ToString().Equals("0")).ToArray();
            if (dynsToSave.Length > 0 || _deletedIds.Count > 0)
            {
                foreach (var dyn in dynsToSave)
                {
                    dyn["ModifierId_Id"] = this.Context.UserId;
                    dyn["ModifyDate"] = DateTime.Now;
                }

                // Changed rows and queued deletions go in one call. On success the deletion list
                // is emptied and the sent rows are reset to status 0, so the next save does not
                // resend them; on failure both stay as they were.
                IOperationResult result = MobileServiceHelper.SaveCustF8List(this.Context, dynsToSave, _deletedIds.ToArray());
                if (result.IsSuccess)
                {
                    _deletedIds.Clear();
                    foreach (var dyn in dynsToSave)
                    {
                        dyn["Status"] = 0;
                    }
                    View.ShowMessage(ResManager.LoadKDString("保存成功！", "002013030003826", SubSystemType.MOB));
                }
                else
                {
                    View.ShowMessage(ResManager.LoadKDString("保存失败！", "002014030004567", SubSystemType.MOB));
                }
            }
            else
            {
                // With nothing changed and nothing deleted, success is shown without calling the
                // service.
                View.ShowMessage(ResManager.LoadKDString("保存成功！", "002013030003826", SubSystemType.MOB));
            }
        }

        /// <summary>
        /// 数据校验
        /// </summary>
        /// <param name="dyns"></param>
        /// <returns></returns>
        private bool DataValidate(DynamicObjectCollection dyns)
        {
            // Short-circuits: the default check runs only when no duplicate pairs were found, so
            // at most one error message is shown.
            return FieldRepeatValidate(dyns) && DefaultItemValidate(dyns);
        }

        /// <summary>
        /// 字段重复性校验
        /// </summary>
        /// <param name="dyns"></param>
        /// <returns></returns>
        private bool FieldRepeatValidate(DynamicObjectCollection dyns)
        {
            var msg = new List<string>();
            // The outer loop stops one short of the end because the last row has no later row to
            // compare with. Rows missing either type are ignored on both sides of the comparison.
            for (int i = 0; i < dyns.Count - 1; i++)
            {
                DynamicObject bdItem = dyns[i][_pcBDFieldName] as DynamicObject;
                DynamicObject mobBdItem = dyns[i][_mobBDFieldName] as DynamicObject;

                if (bdItem != null && mobBdItem != null)
                {
                    // The key is the desktop number, '>', then the mobile number. A key already in
                    // msg is not searched again, so each duplicated pair is listed once. Example:
                    // rows A>M, B>M, A>M, A>M give msg ["A>M"].
                    string gkey = Convert.ToString(bdItem[_pcBDNumberName]) + ">" + Convert.ToString(mobBdItem[_mobBDNumberName]);
                    var isExist = msg.FirstOrDefault(item => item.Equals(gkey));
                    if (isExist == null)
                    {
                        for (int j = i + 1; j < dyns.Count; j++)
                        {
                            DynamicObject bdItem2 = dyns[j][_pcBDFieldName] as DynamicObject;
                            DynamicObject mobBdItem2 = dyns[j][_mobBDFieldName] as DynamicObject;

                            if (bdItem2 != null && mobBdItem2 != null)
                            {
                                if (bdItem[_pcBDNumberName].Equals(bdItem2[_pcBDNumberName]) && mobBdItem[_mobBDNumberName].Equals(mobBdItem2[_mobBDNumberName]))
                                {
                                    msg.Add(gkey);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (msg.Count > 0)
            {
                var s = string.Format(ResManager.LoadKDString("违反映射关系唯一性要求：{0}。", "00214066000004618", SubSystemType.MOB), string.Join(",", msg.ToArray()));
                View.ShowErrMessage(s, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 是否设置了默认项
        /// </summary>
        /// <param name="dyns"></param>
        /// <returns></returns>
        private bool DefaultItemValidate(DynamicObjectCollection dyns)
        {
            List<string> msg = new List<string>();
            // Groups rows by desktop type number; each group with no row whose IsDefault is true
            // is reported by that number. Example: rows A (default), A, B give one error listing
            // B.
            foreach (var items in dyns.GroupBy(dyn => ((DynamicObject)dyn["ObjectTypeId"])[_pcBDNumberName]))
            {
                var defaultItem = items.FirstOrDefault(item => Convert.ToBoolean(item["IsDefault"]));
                if (defaultItem == null)
                {
                    var item = items.FirstOrDefault()["ObjectTypeId"] as DynamicObject;
                    msg.Add(item[_pcBDNumberName].ToString());
                }
            }
            if (msg.Count > 0)
            {
                var s = string.Format(ResManager.LoadKDString("未设置默认项的基础资料包括：{0}。", "00214066000004619", SubSystemType.MOB), string.Join(",", msg.ToArray()));
                View.ShowErrMessage(s, "");
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 框架设置：列表字段开启f7查询
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // Restricts the lookup list of each type field with a fixed filter; lookups on other
            // fields are left unfiltered.
            if (e.FieldKey == "FObjectTypeId")
            {
                e.ListFilterParameter.Filter = " FDEVTYPE<>2 AND FMODELTYPEID=400 ";
            }
            else if (e.FieldKey == "FMobileObjectTypeId")
            {
                e.ListFilterParameter.Filter = " FBaseObjectID = 'MOB_CustF8ListBase' OR FID IN ('MOB_F8Material', 'MOB_F8Account') ";
            }
        }

        private void RemoveEmptyRow(DynamicObjectCollection dyns)
        {
            // Walks backwards so RemoveAt does not shift rows that have not been visited yet.
            for (int i = dyns.Count - 1; i >= 0; i--)
            {
                if (dyns[i]["ObjectTypeId"] == null)
                {
                    // The row is queued before it leaves the collection, while its status and ID
                    // can still be read.
                    DeleteRow(dyns[i]);
                    dyns.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 删除行时需要关注状态
        /// </summary>
        /// <param name="dyn"></param>
        private void DeleteRow(DynamicObject dyn)
        {
            // Status 1 rows exist only in the grid, so there is nothing to delete in storage; any
            // other status means the ID is stored.
            if (!dyn["Status"].ToString().Equals("1"))
            {
                _deletedIds.Add(dyn["ID"].ToString());
            }
        }
    }
}
