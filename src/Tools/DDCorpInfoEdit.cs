/*
 * Keeps a single DingDing integration configuration record and, as fields change, builds a mobile
 * entry link into FRemark. OnInitialize looks for a MOB_DDCorpInfo row with the fixed key PKVALUE
 * and, when one is found, opens the bill in edit mode on that key. BeforeSave writes the same key,
 * so opening and saving address the same record. EntityRowClick and DataChanged copy settings from
 * the chosen cloud app and then call CreateDingLink. CreateDingLink combines the selected form,
 * the form type, the database id, the corp id, the current entry row's agent id and the configured
 * public host. When a needed value is missing, FRemark shows a prompt naming the first missing
 * value instead of a link.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    /// <summary>
    /// 钉钉集成配置插件
    /// </summary>
    public class DDCorpInfoEdit : AbstractBillPlugIn
    {
        /// <summary>
        /// Fixed primary key shared by the existence query, the open parameter and the save step.
        /// </summary>
        private const int PKVALUE = 10010;

        /// <summary>
        /// 界面初始化事件，判断数据是否存在
        /// </summary>
        public override void OnInitialize(InitializeEventArgs e)
        {
            //数据已存在，状态设置为修改
            if (IsDDCorpInfoExits())
            {
                // Setting edit status and the key during initialization makes the view open the
                // stored record instead of a new blank bill.
                e.Paramter.Status = OperationStatus.EDIT;
                ((BillOpenParameter)e.Paramter).PkValue = PKVALUE;
            }
            this.View.SetFormTitle(this.View.BillBusinessInfo.GetForm().Name);
        }

        /// <summary>
        /// 保存前事件
        /// </summary>
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // Index 0 of the data object is set to PKVALUE before every save, so a first save
            // creates the record under the key that OnInitialize later looks for.
            Model.DataObject[0] = PKVALUE;
        }

        /// <summary>
        /// Only clicks in the FEntity grid are handled: a row with a cloud app copies that app's
        /// main form and form type into the header and rebuilds the link, and a row without one
        /// blanks FFormId and FRemark.
        /// </summary>
        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FEntity"))
            {
                DynamicObject dyn = this.Model.GetValue("FCloudAppId", e.Row) as DynamicObject;

                if (dyn != null)
                {
                    if (dyn["FMainForm_Id"] != null)
                    {
                        // Row -1 addresses the header field rather than an entry row; when the app
                        // has no main form, the earlier FFormId value is kept.
                        this.Model.SetItemValueByID("FFormId", dyn["FMainForm_Id"], -1);
                    }
                    this.Model.SetValue("FFormType", dyn["FFormType"]);

                    // CreateDingLink takes the agent id from the entry's current row index.
                    this.CreateDingLink();
                }
                else
                { 
                    Model.SetValue("FFormId", "");
                    Model.SetValue("FRemark", "");
                }
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormId"))
            {
                DynamicObject formdyn = this.Model.GetValue("FFormId") as DynamicObject;
                // A form with ModelTypeSubId 1400 forces form type 1 and locks the control, so the
                // link keeps formType 'mobile'; any other form, or a cleared FFormId, re-enables
                // the control.
                if (formdyn != null && formdyn["ModelTypeSubId"] != null && Convert.ToInt32(formdyn["ModelTypeSubId"]) == 1400)//1050 普通表单 1400 查询报表
                {
                    Model.SetValue("FFormType", 1);
                    this.View.GetControl("FFormType").Enabled = false;
                }
                else
                {
                    this.View.GetControl("FFormType").Enabled = true;
                }

                // Rebuilt in both branches because the form id itself is part of the link.
                this.CreateDingLink();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormType") )
            {
                CreateDingLink();
            }
            else if(StringUtils.EqualsIgnoreCase(e.Field.Key, "FCorpId") || StringUtils.EqualsIgnoreCase(e.Field.Key, "FAgentId") || StringUtils.EqualsIgnoreCase(e.Field.Key, "FCloudAppId"))
            {
                CreateDingLink();
            }
        }

        /// <summary>
        /// 生成一体化链接
        /// </summary>
        private void CreateDingLink()
        {
            // formId comes from index 0 of the referenced form object and stays empty when no form
            // is chosen, which later selects the business-object prompt.
            string formId = "";
            if (this.Model.GetValue("FFormId") != null)
            {
                DynamicObject formdyn = this.Model.GetValue("FFormId") as DynamicObject;
                formId = Convert.ToString(formdyn[0]);
            }

            string formType = "mobile";
            // Only a stored value of '2' gives a list link; null, '1' or any other value gives
            // 'mobile'.
            if (this.Model.GetValue("FFormType") != null && Convert.ToString(this.Model.GetValue("FFormType")) == "2")
            {
                formType = "mobilelist";
            }

            string acctid = this.Context.DBId;
            string corpId = this.Model.GetValue("FCorpId") as string;

            //应用ID默认显示AgentId，维护在单据体中
            int row = this.Model.GetEntryCurrentRowIndex("FEntity");
            string agentId = string.Empty;
            // A negative index means the entry has no current row, so agentId stays empty and the
            // AgentId prompt is shown.
            if (row >= 0)
            {
                agentId = this.Model.GetValue("FAgentId", row) as string;
            }
            
            // The public host is read from the BOS_XunTongConfig system parameter; the property
            // check means a parameter object without FCloudServiceHost leaves the host empty.
            DynamicObject xtconfigdyn = SystemParameterServiceHelper.Load(this.Context, 0, 0, "BOS_XunTongConfig", 0, true);
            string cloudServiceHost = "";
            if (xtconfigdyn != null && xtconfigdyn.DynamicObjectType.Properties.Contains("FCloudServiceHost") && xtconfigdyn["FCloudServiceHost"] != null)
            {
                cloudServiceHost = xtconfigdyn["FCloudServiceHost"].ToString().Trim();
            }

            //自动补/，免得客户无法开启页面
            if (cloudServiceHost.Length > 0)
            {
                // A host not ending in '/' gets one appended, so 'xmobile/cloud.html' joins as a
                // path segment; the length check keeps the last-character index valid for an empty
                // host.
                if ('/'.Equals(cloudServiceHost[cloudServiceHost.Length - 1]) == false)
                {
                    cloudServiceHost += "/";
                }
            }

            // Checks run in the order form, corp id, host, agent id, and only the first missing
            // value is reported; the link is written only when all four are present.
            if (string.IsNullOrWhiteSpace(formId))
            {
                Model.SetValue("FRemark", ResManager.LoadKDString("请选择业务对象。", "00215424000005535", SubSystemType.BOS));
            }
            else if (string.IsNullOrWhiteSpace(corpId))
            {
                this.Model.SetValue("FRemark", ResManager.LoadKDString("请输入企业ID。", "00215424000005536", SubSystemType.BOS));
            }
            else if (string.IsNullOrWhiteSpace(cloudServiceHost))
            {
                this.Model.SetValue("FRemark", ResManager.LoadKDString("系统公网地址为空，请在“移动平台”参数设置里设置“系统公网地址”。", "00215424000005531", SubSystemType.BOS));
                
            }
            else if (string.IsNullOrWhiteSpace(agentId))
            {
                this.Model.SetValue("FRemark", ResManager.LoadKDString("请输入AgentId。", "00215424000005537", SubSystemType.BOS));
                
            }
            else
            {
                // For example, form X, type 'mobile', database 1, corp c and agent a give host +
                // 'xmobile/cloud.html?entryRole=dd&formId=X&formType=mobile&acctid=1&corpid=c&agentid=a'.
                string link = string.Format(cloudServiceHost + "xmobile/cloud.html?entryRole=dd&formId={0}&formType={1}&acctid={2}&corpid={3}&agentid={4}", formId, formType, acctid, corpId, agentId);
                this.Model.SetValue("FRemark", link);
            }         
        }

        /// <summary>
        /// 判断数据是否存在
        /// </summary>
        private Boolean IsDDCorpInfoExits()
        {
            QueryBuilderParemeter para = new QueryBuilderParemeter();
            para.FormId = "MOB_DDCorpInfo";
            para.SelectItems.Add(new SelectorItemInfo("FID"));
            // Any returned row with FID equal to PKVALUE means the configuration already exists.
            para.FilterClauseWihtKey = string.Format("FID = {0}", PKVALUE);
            DynamicObjectCollection objs = QueryServiceHelper.GetDynamicObjectCollection(this.Context, para, null);
            return objs.Count > 0;
        }
    }
}
