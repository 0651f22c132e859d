/*
 * Maintains one integration configuration record under a fixed key and shows a generated mobile
 * entry link in FRemark. OnInitialize opens the stored MOB_IntegrationInfo record in edit mode
 * when it exists. BeforeSave writes the same key, so saves address that record. Row clicks in
 * FEntity and changes to the form or the form type call CreateIntegrationLink. That method
 * combines the chosen form (or MOB_CoreConsole when none is chosen), the form type, the database
 * id and the configured public host. AfterBindData positions the FNoDealMsgTip control according
 * to the user's locale.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    public class IntegrationInfoEdit : AbstractBillPlugIn
    {
        private const int PKVALUE = 10010;

        public override void OnInitialize(InitializeEventArgs e)
        {
            if (this.IsIntegrationInfoExits())
            {
                // Setting edit status and the key here makes the view open the stored record
                // instead of a new one.
                e.Paramter.Status = OperationStatus.EDIT;
                ((BillOpenParameter)e.Paramter).PkValue = PKVALUE;
            }
            base.View.SetFormTitle(base.View.BillBusinessInfo.GetForm().Name);
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // Index 0 receives the fixed key before each save, matching what
            // IsIntegrationInfoExits queries.
            base.Model.DataObject[0] = PKVALUE;
        }

        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FEntity"))
            {
                // A row with a cloud app copies its main form and form type to the header,
                // rebuilds the link and returns early; a row without one clears FFormId and
                // FRemark instead.
                DynamicObject cloudApp = base.Model.GetValue("FCloudAppId", e.Row) as DynamicObject;
                if (cloudApp != null)
                {
                    if (cloudApp["FMainForm_Id"] != null)
                    {
                        // Row -1 targets the header field; if the app has no main form, the
                        // previous FFormId is kept.
                        base.Model.SetItemValueByID("FFormId", cloudApp["FMainForm_Id"], -1);
                    }
                    base.Model.SetValue("FFormType", cloudApp["FFormType"]);
                    this.CreateIntegrationLink();
                    return;
                }
                base.Model.SetValue("FFormId", "");
                base.Model.SetValue("FRemark", "");
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormId"))
            {
                DynamicObject form = base.Model.GetValue("FFormId") as DynamicObject;
                // ModelTypeSubId 1400 forces form type 1 and disables the control, so the link
                // keeps formType 'mobile'; other forms, or no form, re-enable it.
                if (form != null && form["ModelTypeSubId"] != null && Convert.ToInt32(form["ModelTypeSubId"]) == 1400)
                {
                    base.Model.SetValue("FFormType", 1);
                    base.View.GetControl("FFormType").Enabled = false;
                }
                else
                {
                    base.View.GetControl("FFormType").Enabled = true;
                }
                this.CreateIntegrationLink();
                return;
            }
            // Unlike the form id branch, this only rebuilds the link and leaves the control state
            // alone.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormType"))
            {
                this.CreateIntegrationLink();
            }
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            Control control = base.View.GetControl("FNoDealMsgTip");
            // LCID 2052 is Simplified Chinese and 1033 is US English; other locales keep the tip
            // at its designed position.
            if (this.Context.UserLocale.LCID == 2052)
            {
                control.SetLeft(360);
            }
            else if (this.Context.UserLocale.LCID == 1033)
            {
                control.SetLeft(480);
            }
            // Refreshes the control on the client so the new left offset is shown.
            base.View.UpdateView("FNoDealMsgTip");
        }

        private void CreateIntegrationLink()
        {
            // MOB_CoreConsole is the default, so a link is always produced; unlike the DingDing
            // link, there are no prompts for missing values.
            string formId = "MOB_CoreConsole";
            if (base.Model.GetValue("FFormId") != null)
            {
                DynamicObject form = base.Model.GetValue("FFormId") as DynamicObject;
                formId = Convert.ToString(form[0]);
            }
            string formType = "mobile";
            if (base.Model.GetValue("FFormType") != null && Convert.ToString(base.Model.GetValue("FFormType")) == "2")
            {
                formType = "mobilelist";
            }
            string dbid = this.Context.DBId;
            string cloudServiceHost = "";
            DynamicObject xunTongConfig = SystemParameterServiceHelper.Load(base.Context, 0L, 0L, "BOS_XunTongConfig", 0L, true);
            if (xunTongConfig != null && xunTongConfig.DynamicObjectType.Properties.Contains("FCloudServiceHost") && xunTongConfig["FCloudServiceHost"] != null)
            {
                cloudServiceHost = xunTongConfig["FCloudServiceHost"].ToString().Trim();
            }
            if (cloudServiceHost.Length > 0)
            {
                // Appends '/' when the host does not end with one; an empty host stays empty, so
                // the link then starts at 'xmobile/'.
                if (!'/'.Equals(cloudServiceHost[cloudServiceHost.Length - 1]))
                {
                    cloudServiceHost += "/";
                }
            }
            // APPID, SIGN and TIMESTAMP stay as literal text in the query string; only three
            // values are filled in, e.g. with no form and type 2 it gives
            // ...formId=MOB_CoreConsole&formType=mobilelist&acctid=<database id>.
            string link = string.Format(cloudServiceHost + "xmobile/cloud.html?entryRole=oo&formId={0}&formType={1}&acctid={2}&appid=APPID&sign=SIGN&timestamp=TIMESTAMP", new object[]
            {
                formId,
                formType,
                dbid
            });
            base.Model.SetValue("FRemark", link);
        }

        private bool IsIntegrationInfoExits()
        {
            QueryBuilderParemeter queryParameter = new QueryBuilderParemeter();
            queryParameter.FormId = "MOB_IntegrationInfo";
            queryParameter.SelectItems.Add(new SelectorItemInfo("FID"));
            queryParameter.FilterClauseWihtKey = string.Format("FID = {0}", PKVALUE);
            // Any row with FID equal to PKVALUE counts as an existing record.
            DynamicObjectCollection rows = QueryServiceHelper.GetDynamicObjectCollection(base.Context, queryParameter, null);
            return rows.Count > 0;
        }
    }
}
