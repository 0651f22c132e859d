/*
 * Runs a dialog that lists a given form's fields in a grid with a check box per row, and returns
 * the keys of the checked rows to the calling window. OnInitialize reads the form id and the entry
 * key from the custom parameters. After binding, FillData loads that form's metadata and writes
 * one grid row for each non-proxy field of the head entity and of the entity whose key matches the
 * entry key. The OK button runs ReturnData, which collects the checked keys through GetSelectData
 * and returns them as a list before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 移动平台单据配置字段选择插件
    /// </summary>
    [Description("移动平台单据配置字段选择插件")]
    public class MobileConfigFiledsInfoEdit : AbstractDynamicFormPlugIn
    {
        // 需要获取字段的单据唯一标识
        private string strFormId = string.Empty;

        // 需要获取字段的单据头或者单据体的唯一标识
        private string strEntryMarkID = string.Empty;

        // 单据信息
        private BusinessInfo businessInfo;

        // 选中的字段
        private List<string> lstSelectField = new List<string>();

        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // FORMID names the form whose fields are listed and FENTRYMARKID the entry whose
            // fields are listed beside the head's; a missing parameter keeps the empty default.
            object customParameter = e.Paramter.GetCustomParameter("FORMID");
            if (customParameter != null)
            {
                this.strFormId = customParameter.ToString();
            }
            customParameter = e.Paramter.GetCustomParameter("FENTRYMARKID");
            if (customParameter != null)
            {
                this.strEntryMarkID = customParameter.ToString();
            }
            // 如果单据唯一标识为空，不可继续
            if (string.IsNullOrWhiteSpace(this.strFormId))
            {
                this.View.ShowErrMessage(ResManager.LoadKDString("没有传递单据的唯一标识！", "002014030005245", SubSystemType.MOB, new object[0]), "", MessageBoxType.Advise);
                return;
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            this.FillData();
            // The selection list is reset after every bind, so keys collected earlier do not carry
            // over into a freshly filled grid.
            this.lstSelectField = new List<string>();
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            string barItemKey = e.BarItemKey.ToUpperInvariant();
            if (barItemKey != null)
            {
                if (!(barItemKey == "TBBUTTON_OK"))
                {
                    if (!(barItemKey == "TBBUTTON_EXIT"))
                    {
                        return;
                    }
                }
                else
                {
                    this.ReturnData();
                    return;
                }
                this.View.Close();
            }
        }

        // 填充字段数据
        private void FillData()
        {
            // OnInitialize only shows a message for an empty form id and does not stop binding, so
            // the list stays empty then.
            if (string.IsNullOrWhiteSpace(this.strFormId))
            {
                return;
            }
            FormMetadata metaData = MetaDataServiceHelper.GetFormMetaData(this.Context, this.strFormId);
            this.businessInfo = metaData.BusinessInfo;
            // The FFieldInfo entity comes from this dialog's own metadata, while businessInfo
            // holds the metadata of the form being inspected.
            Entity entity = this.View.BusinessInfo.GetEntity("FFieldInfo");
            this.View.Model.BeginIniti();
            // Existing rows are removed first, so binding again does not add a second copy of
            // every field.
            this.View.Model.DeleteEntryData("FFieldInfo");
            IList<Entity> entrys = this.businessInfo.Entrys;
            // rowIndex is the next row index and grows only for rows actually added, so skipped proxy
            // fields leave no gaps.
            int rowIndex = 0;
            for (int i = 0; i < entrys.Count; i++)
            {
                // Head entities are always listed; any other entity is listed only when its key
                // equals the passed entry key, ignoring case.
                if (entrys[i] is HeadEntity || entrys[i].Key.ToUpperInvariant() == this.strEntryMarkID.ToUpperInvariant())
                {
                    List<Field> fields = entrys[i].Fields;
                    if (fields != null)
                    {
                        foreach (var field in fields)
                        {
                            if (field is ProxyField)
                            {
                                continue;
                            }

                            this.View.Model.CreateNewEntryRow(entity, rowIndex);
                            // Each new row starts unchecked and records the owning entity's name,
                            // the field key that ReturnData hands back, and the field's display
                            // name.
                            this.View.Model.SetValue("FIsSelect", false, rowIndex);
                            this.View.Model.SetValue("FLocal", field.Entity.Name.ToString(), rowIndex);
                            this.View.Model.SetValue("FFieldKey", field.Key, rowIndex);
                            this.View.Model.SetValue("FFieldName", field.Name.ToString(), rowIndex);
                            rowIndex++;
                        }
                    }
                }
            }
            // The row writes sit between BeginIniti and EndIniti, and UpdateView then redraws the
            // FFieldInfo grid so the new rows show.
            this.View.Model.EndIniti();
            this.View.UpdateView("FFieldInfo");
        }

        // 获取已选中的行
        private void GetSelectData()
        {
            int entryRowCount = this.View.Model.GetEntryRowCount("FFieldInfo");
            // The field objects for FIsSelect and FFieldKey come from the
            // BAS_MobileConfigFiledsInfo form metadata and are used to read each row's cell
            // values.
            var fieldIsSelect = MetaDataServiceHelper.GetFormMetaData(this.Context, "BAS_MobileConfigFiledsInfo").BusinessInfo.GetField("FIsSelect");
            var fieldKey = MetaDataServiceHelper.GetFormMetaData(this.Context, "BAS_MobileConfigFiledsInfo").BusinessInfo.GetField("FFieldKey");
            for (int i = 0; i < entryRowCount; i++)
            {
                // A row counts only when its check box converts to true; with rows A unchecked, B
                // checked and C checked, the list gains B and then C, in grid order.
                if (System.Convert.ToBoolean(this.View.Model.GetValue(fieldIsSelect, i)))
                {
                    // Keys are appended, not replaced, so the list depends on the reset done after
                    // binding.
                    this.lstSelectField.Add(this.View.Model.GetValue(fieldKey, i).ToString());
                }
            }
        }

        private void ReturnData()
        {
            this.GetSelectData();
            // With no checked row, the dialog stays open with a message so the user can tick a
            // field and press OK again.
            if (this.lstSelectField.Count == 0)
            {
                this.View.ShowMessage(ResManager.LoadKDString("字段选择错误，请重新选择！", "002014030005248", SubSystemType.MOB, new object[0]), MessageBoxType.Advise);
                return;
            }
            JSONObject jsonObject = new JSONObject();
            // FieldKey carries the whole list of selected keys, in grid order.
            jsonObject.Add("FieldKey", this.lstSelectField);
            this.View.ReturnToParentWindow(jsonObject);
            this.View.Close();
        }

    }
}
