/*
 * Fills and colours a configuration-check form. On a new record, it copies the check class name
 * and one entry row per check item from the CheckObjectInfo registered under this form's id. After
 * binding, it marks each row as passed or failed, fills the handler text for failed rows and
 * paints failed rows red. Double-clicking a row opens the form named in its FPath. Clicking the
 * FHandler cell runs that item's repair, then reruns ToolsServiceHelper.ConfigCheck on the whole
 * data object and refreshes the view.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    public class BaseConfigCheckEdit : AdminDymFormPermissionPlugIn
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            var formId = this.View.BillBusinessInfo.GetForm().Id;
            CheckObjectInfo info = CheckObjectInfo.GetCheckObject(formId);
            int row = 0;
            // The class name and all item rows are written between BeginIniti and EndIniti, so
            // nothing in this loop should return before EndIniti runs.
            this.Model.BeginIniti();
            this.Model.SetValue("FCheckClassName", info.CheckClassName);
            foreach (var item in info.CheckItems)
            {
                // The row count is read again before each insert, so every item is appended at the
                // end. Starting from an empty grid, item n lands in row n-1.
                row = this.Model.GetEntryRowCount("FCheckItems");
                this.Model.InsertEntryRow("FCheckItems", row);
                this.Model.SetValue("FKey", item.Key, row);
                this.Model.SetValue("FName", item.Name, row);
                this.Model.SetValue("FDescription", item.Description, row);
                this.Model.SetValue("FResult", item.Result, row);
                this.Model.SetValue("FClassName", item.ClassName, row);
            }
            this.Model.EndIniti();
        }

        public override void AfterBindData(EventArgs e)
        {
            List<KeyValuePair<int, string>> colors = new List<KeyValuePair<int, string>>();
            var entry = this.View.GetControl<EntryGrid>("FCheckItems");
            for (int i = 0; i < this.Model.GetEntryRowCount("FCheckItems"); i++)
            {
                // FResult is unboxed straight to bool, so every row must hold a boolean there; a
                // null would throw.
                if ((bool)this.Model.GetValue("FResult", i) != true)
                {
                    // Only failed rows go into this list, and the same list colours five columns
                    // below, so passing rows keep their default colour.
                    colors.Add(new KeyValuePair<int, string>(i, "#FF0000"));
                    this.Model.SetValue("FResultMessage", ResManager.LoadKDString("不通过", "0021179000003062", SubSystemType.BOS), i);
                    int itemid = Convert.ToInt32(this.Model.GetValue("FKey", i));
                    // The handler text comes from the CheckItemInfo found by the row's FKey. An
                    // unknown key leaves FHandler unchanged.
                    var item = CheckItemInfo.GetCheckItem(itemid);
                    if (item != null)
                    {
                        this.Model.SetValue("FHandler", item.Handler, i);
                    }
                }
                else
                {
                    this.Model.SetValue("FResultMessage", ResManager.LoadKDString("通过", "0021179000003063", SubSystemType.BOS), i);
                    this.Model.SetValue("FHandler", "", i);
                }
            }
            entry.SetCellsForecolor("FSeq", colors);
            entry.SetCellsForecolor("FName", colors);
            entry.SetCellsForecolor("FDescription", colors);
            entry.SetCellsForecolor("FResultMessage", colors);
            entry.SetCellsForecolor("FHandler", colors);
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FCheckItems"))
            {
                string path = "";
                if (this.Model.GetValue("FPath", e.Row) != null)
                {
                    path = this.Model.GetValue("FPath", e.Row).ToString();
                }
                if (!string.IsNullOrWhiteSpace(path))
                {
                    DynamicFormShowParameter paras = null;
                    // BOS_XunTongConfig is opened as a plain dynamic form; any other path is
                    // opened as a list form.
                    if (StringUtils.EqualsIgnoreCase(path, "BOS_XunTongConfig"))
                    {
                        paras = new DynamicFormShowParameter();
                    }
                    else
                    {
                        paras = new Core.List.ListShowParameter();
                    }
                    paras.OpenStyle.ShowType = ShowType.Modal;
                    paras.FormId = path;
                    paras.ParentPageId = this.View.PageId;
                    paras.PageId = Guid.NewGuid().ToString();
                    this.View.ShowForm(paras);
                }
            }
        }

        public override void EntryButtonCellClick(EntryButtonCellClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.FieldKey, "FHandler"))
            {
                int itemid = Convert.ToInt32(this.Model.GetValue("FKey", e.Row));
                var item = CheckItemInfo.GetCheckItem(itemid);
                if (item != null)
                {
                    // If the repair returns false, the grid is left as it is. On success, the
                    // check is rerun, its returned object replaces the model data, and UpdateView
                    // redraws the form.
                    bool result = RepairService.Repair(this.View, item.HandlerType, item.HandlerParameter);
                    if (result)
                    {
                        var dyo = ToolsServiceHelper.ConfigCheck(this.Context, this.Model.DataObject);
                        this.Model.DataObject = dyo;
                        this.View.UpdateView();
                    }
                }
            }
        }
    }
}
