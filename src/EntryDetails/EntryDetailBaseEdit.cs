/*
 * A base plug-in for a mobile page that edits one row of a parent mobile bill's proxy line table.
 * OnInitialize reads the proxy table key and row index from the open parameters and builds an
 * EntryDetailService for the parent view. The protected Source helpers read and write the parent
 * row through that service using RowIndex. Subclasses fill the page in FillEntryDetail and write
 * it back in ReturnToProxyEntry, which the OK button calls. Lot lookups are narrowed to the chosen
 * organisation and material.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Mobile.Web.Job;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Web;
using Kingdee.BOS.Web.Core;
using System;
using System.ComponentModel;
using System.Data;

namespace Kingdee.BOS.Mobile.FormPlugIns.EntryDetails
{
    /// <summary>
    /// 手机分录详情面板插件
    /// </summary>
    [Description("移动分录自定义详情界面插件基类")]
    public class EntryDetailBaseEdit: Kingdee.BOS.Mobile.PlugIn.AbstractMobilePlugin
    {
        /// <summary>
        /// 影射子单据体标识
        /// </summary>
        protected string EntryKey { get; private set; }

        /// <summary>
        /// 影射子单据体行号
        /// </summary>
        protected int RowIndex { get; private set; }

        /// <summary>
        /// 影射上级单据视图
        /// </summary>
        protected MobileBillView ParentFormView { get; private set; }
        /// <summary>
        /// Created in OnInitialize; the Source helpers depend on it.
        /// </summary>
        private EntryDetailService _sevice;
        public override void OnInitialize(InitializeEventArgs e)
        {
            // A missing parameter leaves EntryKey null or RowIndex 0.
            if(View.OpenParameter.GetCustomParameter("ProxyEntryKey") !=null)
            {
                this.EntryKey = View.OpenParameter.GetCustomParameter("ProxyEntryKey").ToString();
            }
            if (View.OpenParameter.GetCustomParameter("ProxyEntryRowIndex") != null)
            {
                this.RowIndex = Convert.ToInt32(View.OpenParameter.GetCustomParameter("ProxyEntryRowIndex"));
            }
            // The as cast gives null when the parent view is not a MobileBillView.
            this.ParentFormView = View.ParentFormView as MobileBillView;
            // The service receives the row index at start, but each helper passes the current
            // RowIndex again, which matters because SaveEntryDetail can change it.
            this._sevice = new EntryDetailService(ParentFormView, this.EntryKey,this.RowIndex);
        }
        public override void AfterCreateNewData(EventArgs e)
        {
            FillEntryDetail();
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key.ToUpper())
            {
                case "FOK":
                    this.SaveEntryDetail();
                    break;
                case "FCLOSE":
                    this.View.Close();
                    break;
            }
        }
        /// <summary>
        /// 保存分录详情
        /// </summary>
        private void SaveEntryDetail()
        {
            var view = ParentFormView;
            // When adding, RowIndex is set to the row count taken before the source row is
            // created. Example: with 3 rows the new row is index 3, and ReturnToProxyEntry then
            // writes into it.
            if (View.OpenParameter.Status == OperationStatus.ADDNEW)
            {
                //获取影射分录实体
                var entryEntity = view.BusinessInfo.GetEntity(this.EntryKey) as MobileProxyEntryEntity;
                this.RowIndex = view.BillModel.GetEntryRowCount(entryEntity.SourceEntityKey);
                view.BillModel.CreateNewEntryRow(entryEntity.SourceEntityKey);
            }
            // Data is written back before the parent receives "Ok" and the page closes.
            this.ReturnToProxyEntry();
            View.ReturnToParentWindow("Ok");
            View.Close();
        }
        /// <summary>
        /// 填充分录详情
        /// </summary>
        virtual protected void FillEntryDetail()
        {
        }
        /// <summary>
        /// 回传分录详情数据
        /// </summary>
        virtual protected void ReturnToProxyEntry()
        {
        }

        protected object GetSourceFieldValue(string key)
        {
            // Reads the parent value for the current row.
            return _sevice.GetProxyFieldValue(key, this.RowIndex);
        }
        protected void SetSourceFieldValue(string key,object value)
        {
            _sevice.SetProxyFieldValue(key, value, this.RowIndex);
        }
        protected void SetSourceItemValueByID(string key, object value)
        {
            _sevice.SetProxyFieldItemValueByID(key, value, this.RowIndex);
        }

        protected void SetSourceItemValueByNumber(string key, string number)
        {
            _sevice.SetProxyFieldItemValueByNumber(key, number,this.RowIndex);
        }
        /// <summary>
        /// Unlike the other helpers, no row index is passed here.
        /// </summary>
        protected long GetSourceFieldUserOrgId(string fieldKey)
        {
            return this._sevice.GetProxyFieldUserOrgId(fieldKey);
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // Lot lookups are filtered by lot status and business type. The cancel-status
            // condition is added only when the user parameter for cancelled lots is off, which
            // gives "(FLotStatus = '1' AND FBizType = '1'  AND FCancelStatus = 'A' )".
            if (e.BaseDataField is LotField)
            {
                //要启用作废批号
                bool flotCancelStarted = GetLotCancelUseSetting();
                string lotCancelfilterString = " (FLotStatus = '1' AND FBizType = '1' ";
                if (!flotCancelStarted)
                {
                    lotCancelfilterString += $" AND FCancelStatus = 'A' ";
                }
                lotCancelfilterString += ")";
                string lotCommonFilter = GetLotCommonFilter(e.BaseDataField as LotField);
                if (string.IsNullOrWhiteSpace(lotCommonFilter))
                {
                    View.ShowMessage(ResManager.LoadKDString("请先录入批号对应的库存组织和物料！", "002012030003658", SubSystemType.MOBILE), MessageBoxType.Notice);
                    // Without both an organisation and a material, the lookup is cancelled and a
                    // notice is shown.
                    e.Cancel = true;
                    return;
                }
                else
                {
                    lotCommonFilter = StringUtils.JoinFilterString(lotCommonFilter, lotCancelfilterString, "AND");
                    // The lot conditions are ANDed with any filter the lookup already carries.
                    e.ListFilterParameter.Filter = StringUtils.JoinFilterString(lotCommonFilter, e.ListFilterParameter.Filter, "AND");
                }
            }
        }

        /// <summary>
        /// The organisation comes from OrgFieldKey and the material from ControlFieldKey, both in
        /// this page's model. A material whose Id is positive contributes its master id. If either
        /// is missing, an empty string is returned. Example: organisation 100 and material master
        /// 200 give " (  FUseOrgId = 100 AND FMaterialId = 200 ) ".
        /// </summary>
        protected string GetLotCommonFilter(LotField lotField)
        {
            long nOrgID = 0;
            DynamicObject dyField = this.View.Model.GetValue(lotField.OrgFieldKey) as DynamicObject;
            if (dyField != null)
            {
                if (Convert.ToInt64(dyField["Id"]) > 0)
                {
                    nOrgID = Convert.ToInt64(dyField["Id"]);
                }
            }
            long nMeterialID = 0;
            dyField = this.View.Model.GetValue(lotField.ControlFieldKey) as DynamicObject;
            if (dyField != null)
            {
                if (Convert.ToInt64(dyField["Id"]) > 0)
                {
                    nMeterialID = Convert.ToInt64(dyField[FormConst.MASTER_ID]);
                }
            }
            if (nOrgID < 1 || nMeterialID < 1)
            {
                return "";
            }
            //必须是指定的单据可用
            string filter = " ( ";
            filter += string.Format(" FUseOrgId = {0} AND FMaterialId = {1} ", nOrgID, nMeterialID);
            filter += ") ";
            return filter;
        }

        private bool GetLotCancelUseSetting()
        {
            // The parent form's ParameterObjectId, when set, replaces the default parameter form.
            string settingsFormId = "BOS_BillUserParameter";
            if (!string.IsNullOrWhiteSpace(this.View.ParentFormView.BusinessInfo.GetForm().ParameterObjectId))
            {
                settingsFormId = this.View.ParentFormView.BusinessInfo.GetForm().ParameterObjectId;
            }
            FormMetadata settingsMeta = MetaDataServiceHelper.Load(this.Context, settingsFormId, true) as FormMetadata;
            if (settingsMeta == null)
            {
                return false;
            }
            bool flotCanceled = false;
            // The setting is loaded for the current user and the parent form id. UseCancelLot
            // counts only when the property exists and is not blank; otherwise the result is
            // false.
            DynamicObject userParams = UserParamterServiceHelper.Load(this.Context, settingsMeta.BusinessInfo, this.Context.UserId, this.View.ParentFormView.BusinessInfo.GetForm().Id, "UserParameter");
            if (userParams != null && userParams.DynamicObjectType.Properties.ContainsKey("UseCancelLot") && userParams["UseCancelLot"] != null && !string.IsNullOrWhiteSpace(userParams["UseCancelLot"].ToString()))
            {
                flotCanceled = Convert.ToBoolean(userParams["UseCancelLot"]);
            }
            return flotCanceled;
        }
    }
}
