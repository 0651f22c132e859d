/*
 * Runs the mobile entry-detail form for one row of a proxy entry on the parent mobile bill.
 * OnSetBusinessInfo copies the form metadata, creates the EntryDetailService and adds the proxy
 * fields it returns; OnSetLayoutInfo and AfterBindData then use that list, so they depend on it
 * running first. AfterCreateNewData fills the form from the parent. OK writes the edits back to
 * the parent. Close removes a parent row that this view created. F7 lookups are filtered by the
 * parent's organisation, material and row data.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.BasedataController.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.KeyElement;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.Bill;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ResultEntity;
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.Mobile.FormPlugIns.EntryDetails
{
    [System.ComponentModel.Description("移动分录详情界面插件")]
    public class EntryDetailEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Tied to the parent view, the proxy entry key and the row index given when the form
        /// opened.
        /// </summary>
        private EntryDetailService _sevice;
        /// <summary>
        /// Proxy fields are added to this copy, and it becomes both the business and the bill
        /// business info of the view.
        /// </summary>
        private BusinessInfo _myBusinessInfo;
        private LayoutInfo _myLayoutInfo;
        private List<FieldAppearance> _lstAppearance;
        /// <summary>
        /// Stays -1 until BeforeF7Select creates a parent row in add-new mode; OK and Close both
        /// read it.
        /// </summary>
        private int _newRowIndex = -1;
        /// <summary>
        /// Parent entity row passed as context to the core filter of base-data lookups.
        /// </summary>
        private DynamicObject _currentTempRow;

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            IBillView parentView = (this.View.ParentFormView as IMobileBillView).BillView;
            foreach (FieldAppearance appearance in _lstAppearance)
            {
                // A field hidden on the parent is hidden here and its enabled state is not
                // checked.
                bool isVisable = parentView.StyleManager.GetVisible(appearance);
                if (!isVisable)
                {
                    this.View.GetControl(appearance.Key).SetCustomPropertyValue("visible", false);
                    continue;
                }
                bool isEditable = parentView.StyleManager.GetEnabled(appearance);
                if (!isEditable)
                {
                    this.View.GetControl(appearance.Key).SetCustomPropertyValue("disabled", true);
                }
                // File, attachment and picture fields are hidden even when the parent shows them.
                if (appearance is FileUpdateFieldAppearance || appearance is AttachmentFieldAppearance || appearance is PictureFieldAppearance)
                {
                    this.View.GetControl(appearance.Key).SetCustomPropertyValue("visible", false);
                }
            }
        }

        public override void OnSetBusinessInfo(SetBusinessInfoArgs e)
        {
            string proxyKey = this.View.OpenParameter.GetCustomParameter("ProxyEntryKey") as string;
            // Convert.ToInt32 turns a missing parameter into 0, which points at the first row.
            int proxyRowIndex = Convert.ToInt32(this.View.OpenParameter.GetCustomParameter("ProxyEntryRowIndex"));

            _myBusinessInfo = (BusinessInfo)ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.BusinessInfo);
            _myLayoutInfo = (LayoutInfo)ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.GetLayoutInfo());
            _sevice = new EntryDetailService(this.View.ParentFormView as IMobileBillView, proxyKey, proxyRowIndex);
            _lstAppearance = _sevice.GetProxyFieldAppearance();
            foreach (var appearance in _lstAppearance)
            {
                // 增加附加字段
                _myBusinessInfo.Add(appearance.Field);
            }
            // Runs the init pair once, after every proxy field has been added.
            _myBusinessInfo.BeginInit();
            _myBusinessInfo.EndInit();

            e.BusinessInfo = _myBusinessInfo;
            e.BillBusinessInfo = _myBusinessInfo;
        }

        public override void OnSetLayoutInfo(SetLayoutInfoArgs e)
        {
            // Holds only the proxy appearances, so the container receives just those controls
            // while _myLayoutInfo gets them on top of the full layout.
            LayoutInfo lInfo = new LayoutInfo();
            foreach (var appearance in _lstAppearance)
            {
                _myLayoutInfo.Add(appearance);
                lInfo.Add(appearance);
            }
            e.LayoutInfo = _myLayoutInfo;
            // The FEntryDetail container is only looked up when there is at least one proxy field.
            if (_lstAppearance.Count > 0)
            {
                Container container = this.View.GetControl<Container>("FEntryDetail");
                container.AddControls(lInfo);
            }
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            _sevice.FillEntryDetail(this.View);
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            // Upper-casing makes the button key match whatever its case.
            switch (e.Key.ToUpper())
            {
                case "FOK":
                    {
                        // Passes the status and _newRowIndex so the service knows which parent row
                        // to update; the index is still -1 if no lookup created a row.
                        _sevice.UpdateParentView(this.View, this.View.OpenParameter.Status, _newRowIndex);
                        this.View.ReturnToParentWindow("Ok");
                        this.View.Close();
                    }
                    break;
                case "FCLOSE":
                    {
                        // 如果是新增行，关闭窗口时要删除刚才新增的行
                        if (this.View.OpenParameter.Status == OperationStatus.ADDNEW && _newRowIndex >= 0)
                        {
                            string proxyKey = this.View.OpenParameter.GetCustomParameter("ProxyEntryKey") as string;
                            MobileProxyEntryEntity parentEntryEntity = this.View.ParentFormView.BusinessInfo.GetEntity(proxyKey) as MobileProxyEntryEntity;
                            (this.View.ParentFormView as MobileBillView).BillModel.DeleteEntryRow(parentEntryEntity.SourceEntityKey, _newRowIndex);
                        }
                        this.View.Close();
                    }
                    break;
            }
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // Lot lookups get their own filter and return early, so they skip the use-org and
            // core-filter steps below.
            if (e.BaseDataField is LotField)
            {
                // With the user setting off, this becomes " (FLotStatus = '1' AND FBizType = '1'
                // AND FCancelStatus = 'A' )"; with it on, the cancel-status condition is left out.
                string lotCancelStatus = string.Format(" (FLotStatus = '{0}' AND FBizType = '{1}' ", "1", "1");
                bool lotCancelUserSetting = GetLotCancelUseSetting();  //获取用户参数是否启用批号作废
                if (!lotCancelUserSetting)
                {
                    lotCancelStatus += string.Format(" AND FCancelStatus = '{0}' ", "A");
                }
                lotCancelStatus += ")";

                string lotFilterStr = GetLotCommonFilter(e.BaseDataField as LotField);
                // An empty result means the lot field has no organisation key or the organisation
                // or material is not filled yet, so the lookup is cancelled with a message.
                if (string.IsNullOrWhiteSpace(lotFilterStr))
                {
                    this.View.ShowMessage(ResManager.LoadKDString("请先录入批号对应的库存组织和物料！", "002012030003658", SubSystemType.BD));
                    e.Cancel = true;
                    return;
                }
                // The lot condition and the status condition are joined first, then combined with
                // any filter the list already had.
                lotFilterStr = StringUtils.JoinFilterString(lotFilterStr, lotCancelStatus, "AND");
                e.ListFilterParameter.Filter = StringUtils.JoinFilterString(lotFilterStr, e.ListFilterParameter.Filter, "AND");
                return;
            }

            // 设置基础资料使用组织
            if (e.DynamicFormShowParameter is ListShowParameter)
            {
                // Only a positive org id overrides the list's use organisation.
                long userOrgId = _sevice.GetProxyFieldUserOrgId(e.FieldKey);
                if (userOrgId > 0)
                {
                    (e.DynamicFormShowParameter as ListShowParameter).UseOrgId = userOrgId;
                }
            }

            // The field is read from the parent's source form metadata. Fields that are not base
            // data stop here, after the use organisation has been set.
            BaseDataField field = (this.View.ParentFormView as MobileBillView).SourceformMetadata.BusinessInfo.GetField(e.FieldKey) as BaseDataField;
            if (field == null)
            {
                return;
            }

            if (this.View.OpenParameter.Status == OperationStatus.ADDNEW)
            {
                // Only the first lookup in add-new mode creates a parent row; later lookups reuse
                // it.
                if (_newRowIndex < 0)
                {
                    string proxyKey = this.View.OpenParameter.GetCustomParameter("ProxyEntryKey") as string;
                    MobileProxyEntryEntity parentEntryEntity = this.View.ParentFormView.BusinessInfo.GetEntity(proxyKey) as MobileProxyEntryEntity;

                    // The count before creation is the new row's index. With 3 existing rows, the
                    // new row is index 3.
                    int rowIndex = (this.View.ParentFormView as MobileBillView).BillModel.GetEntryRowCount(parentEntryEntity.SourceEntityKey);
                    // 创建新行
                    (this.View.ParentFormView as MobileBillView).BillModel.CreateNewEntryRow(parentEntryEntity.SourceEntityKey);
                    _currentTempRow = (this.View.ParentFormView as MobileBillView).BillModel.GetEntityDataObject(field.Entity, rowIndex);
                    _newRowIndex = rowIndex;
                }
            }
            else
            {
                // When not adding, the row index passed at open time selects the existing parent
                // row.
                int parentRowIndex = Convert.ToInt32(this.View.OpenParameter.GetCustomParameter("ProxyEntryRowIndex"));
                _currentTempRow = (this.View.ParentFormView as MobileBillView).BillModel.GetEntityDataObject(field.Entity, parentRowIndex);
            }

            // Organisation lookups drop whatever filter the list already carried before the core
            // filter below is added to it.
            if (field is OrgField)
            {
                (e.DynamicFormShowParameter as ListShowParameter).ListFilterParameter.Filter = "";
            }

            // 设置查询过滤
            BuildCoreFilterArgs args = new BuildCoreFilterArgs((this.View.ParentFormView as MobileBillView).BillModel, field, _currentTempRow);
            // The field's controller builds the filter from the parent model and row. It is then
            // AND-joined with the list's current filter.
            string filter = field.Controller.BuildCoreFilter(args);
            e.ListFilterParameter.Filter = StringUtils.JoinFilterString(filter, e.ListFilterParameter.Filter, "AND");
        }

        /// <summary>
        /// 获取批号基础资料过滤条件
        /// </summary>
        /// <param name="lotField"></param>
        /// <returns></returns>
        private string GetLotCommonFilter(LotField lotField)
        {
            // Takes the organisation from the parent view's field and the material from this
            // form's own model, then returns "" unless both ids are at least 1.
            long opreOrgId = 0;
            if (string.IsNullOrWhiteSpace(lotField.OrgFieldKey))
            {
                return "";
            }
            DynamicObject opreOrgObj = _sevice.GetParentViewFieldValue(this.View, lotField.OrgFieldKey) as DynamicObject;
            if (opreOrgObj != null && Convert.ToInt64(opreOrgObj["Id"]) > 0)
            {
                opreOrgId = Convert.ToInt64(opreOrgObj["Id"]);
            }
            long materialId = 0;
            opreOrgObj = View.Model.GetValue(lotField.ControlFieldKey) as DynamicObject;
            if (opreOrgObj != null && Convert.ToInt64(opreOrgObj["Id"]) > 0)
            {
                // The material's master id, not its own Id, goes into the filter.
                materialId = Convert.ToInt64(opreOrgObj[FormConst.MASTER_ID]);
            }
            if (opreOrgId < 1 || materialId < 1)
            {
                return "";
            }
            string lotCommonFilter = " ( ";
            // Organisation 100 and material master 200 give " (  FUseOrgId = 100 AND FMaterialId =
            // 200 ) ".
            lotCommonFilter += String.Format(" FUseOrgId = {0} AND FMaterialId = {1} ", opreOrgId, materialId);
            lotCommonFilter += ") ";
            return lotCommonFilter;
        }

        /// <summary>
        /// 获取用户参数是否启用批号作废
        /// </summary>
        /// <returns>true/false</returns>
        private bool GetLotCancelUseSetting()
        {
            // Falls back to the generic bill user-parameter form unless the parent form names its
            // own parameter object.
            string settingsFormId = "BOS_BillUserParameter";//专用参数表标识
            if (!string.IsNullOrWhiteSpace(this.View.ParentFormView.BusinessInfo.GetForm().ParameterObjectId))
            {
                settingsFormId = this.View.ParentFormView.BusinessInfo.GetForm().ParameterObjectId;
            }
            var formMetadata = MetaDataServiceHelper.Load(this.Context, settingsFormId, true) as FormMetadata;
            // If the parameter metadata cannot be loaded, the setting counts as off.
            if (formMetadata == null)
            {
                return false;
            }
            //获取默认值
            bool lotCancelUseFlag = false;
            DynamicObject userParameter = UserParamterServiceHelper.Load(this.Context, formMetadata.BusinessInfo, this.Context.UserId, this.View.ParentFormView.BusinessInfo.GetForm().Id, "UserParameter");
            // The property must exist, be non-null and be non-blank before it is converted;
            // otherwise the result stays false.
            if (userParameter != null && userParameter.DynamicObjectType.Properties.ContainsKey("UseCancelLot") &&
                userParameter["UseCancelLot"] != null && !string.IsNullOrWhiteSpace(userParameter["UseCancelLot"].ToString()))
            {
                lotCancelUseFlag = Convert.ToBoolean(userParameter["UseCancelLot"]);
            }
            return lotCancelUseFlag;
        }
    }
}
