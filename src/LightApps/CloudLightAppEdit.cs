/*
 * Keeps a light-app bill's launch URLs in step with its fields. After data is bound, and whenever
 * the main form, the form type or one of the three app fields changes, CreateAppHomeLink rebuilds
 * every URL. It reads the main form's id, the form type and the host stored in the
 * BOS_XunTongConfig system parameter. It then hands them to four builders, which write the XT, DD,
 * WW and developer URLs into their own fields. If the form id or host is missing, all four URL
 * fields get the same message instead, and each builder writes its own message when its app or
 * corporate id is absent.
 */
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.ServiceHelper.CollaborativeCloud;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.LightApps
{
    public class CloudLightAppEdit : AbstractBillPlugIn
    {
        /// <summary>
        /// Builds the links as soon as the model is bound, so the URL fields are filled before any
        /// field is edited.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            CreateAppHomeLink();
        }
        public override void DataChanged(DataChangedEventArgs e)
        {
            // A main form whose ModelTypeSubId is 1400 forces FFormType to 1 and locks it. Any
            // other value, or no main form, unlocks it. In both cases the links are rebuilt
            // afterwards, so they use the form type that was just set.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FMainForm"))
            {
                DynamicObject mainform = this.Model.GetValue("FMainForm") as DynamicObject;
                if (mainform != null && (mainform["ModelTypeSubId"] != null) && (Convert.ToInt32(mainform["ModelTypeSubId"]) == 1400))
                {
                    this.Model.SetValue("FFormType", 1);//显示形式使用单据，且是锁定状态
                    this.View.GetControl("FFormType").Enabled = false;
                }
                else
                {
                    this.View.GetControl("FFormType").Enabled = true;
                }
                CreateAppHomeLink();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FFormType")
                  || StringUtils.EqualsIgnoreCase(e.Field.Key, "FDDApp")
                  || StringUtils.EqualsIgnoreCase(e.Field.Key, "FWXApp")
                  || StringUtils.EqualsIgnoreCase(e.Field.Key, "FXTApp"))
            {
                CreateAppHomeLink();
            }
        }
        /// <summary>
        /// Opens, as a modal form, the corporate-info form that GetDDCorpId or GetWWCorpId later
        /// queries. Other button keys are ignored.
        /// </summary>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FDDSetting"))
            {
                DynamicFormShowParameter para = new DynamicFormShowParameter();
                para.FormId = "MOB_DDCorpInfo";
                para.OpenStyle.ShowType = ShowType.Modal;
                this.View.ShowForm(para);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FWWSetting"))
            {
                DynamicFormShowParameter para = new DynamicFormShowParameter();
                para.FormId = "MOB_WWCorpInfo";
                para.OpenStyle.ShowType = ShowType.Modal;
                this.View.ShowForm(para);
            }
        }
        #region 方法
        /// <summary>
        /// Gathers the shared URL parts and calls the four builders in turn. An early return on a
        /// missing form id or host means no builder runs, so the message from SetALLAppUrl stays in
        /// every URL field.
        /// </summary>
        private void CreateAppHomeLink()
        {
            string formId = "";//如果为空则不进行操作
            if (this.Model.GetValue("FMainForm") != null)
            {
                var mainform = this.Model.GetValue("FMainForm") as DynamicObject;
                // The first property value of the referenced main-form object is used as the form
                // id.
                formId = Convert.ToString(mainform[0]);
            }
            if (String.IsNullOrWhiteSpace(formId))
            {
                SetALLAppUrl(ResManager.LoadKDString("请选择首页表单。", "00215424000005530", SubSystemType.BOS));
                return;
            }
            string formType = "mobile";
            // FFormType 2 selects the list variant; any other value, including null, keeps mobile.
            // For example, FFormType 2 gives formType=mobilelist in every URL.
            if (this.Model.GetValue("FFormType") != null && Convert.ToString(this.Model.GetValue("FFormType")) == "2") { formType = "mobilelist"; }

            // The current database id becomes the acctid query parameter of every URL.
            string acctid = this.Context.DBId;

            #region 取出envhost
            DynamicObject system = SystemParameterServiceHelper.Load(this.Context, 0, 0, "BOS_XunTongConfig");
            string envhost = "";
            // The Contains check lets a parameter object that lacks FCloudServiceHost leave the
            // host empty.
            if (system != null && system.DynamicObjectType.Properties.Contains("FCloudServiceHost") && system["FCloudServiceHost"] != null)
            {
                envhost = system["FCloudServiceHost"].ToString().Trim();
            }
            // A trailing slash is added so the builders can append xmobile/... directly. For
            // example, a host value h without a final slash is stored as h/, which yields
            // h/xmobile/... rather than hxmobile/....
            if (envhost.Length > 0)
            {
                if (('/').Equals(envhost[envhost.Length - 1]) == false)
                {
                    envhost += "/";
                }
            }
            // A host that was whitespace only was trimmed to empty above, so it also ends up here.
            if (String.IsNullOrWhiteSpace(envhost))
            {
                SetALLAppUrl(ResManager.LoadKDString("系统公网地址为空，请在“移动平台”参数设置里设置“系统公网地址”。", "00215424000005531", SubSystemType.BOS));
                return;
            }

            #endregion

            #region 生成云之家
            // Each builder writes only its own field and returns early on its own missing id, so
            // one channel that is not set up does not stop the others.
            SetXTAppUrl(formId, formType, acctid, envhost);

            #endregion

            #region 生成钉钉
            SetDDAppUrl(formId, formType, acctid, envhost);

            #endregion

            #region 生成企业微信
            SetWWAppUrl(formId, formType, acctid, envhost);

            #endregion

            #region 生成开发工作台调试二维码网址
            SetDevAppUrl(formId, formType, acctid, envhost);

            #endregion

        }

        /// <summary>
        /// Unlike the other builders, this one uses the index.html form route with isreturn=1. It
        /// also refreshes FDevLinkBarcode and sets the url property on FDevLink, so both controls
        /// show the new address.
        /// </summary>
        private void SetDevAppUrl(string formId, string formType, string acctid, string serviceHost)
        {
            //soaphost/xmobile/index.html#/form?formId=moborder&formType=mobilelist&acctid=test5_dev         
            string url = string.Format(serviceHost + "xmobile/index.html#/form?formId={0}&formType={1}&acctid={2}&isreturn=1", formId, formType, acctid);
            this.Model.SetValue("FDevUrl", url);
            this.View.UpdateView("FDevLinkBarcode");
            this.View.GetControl("FDevLink").SetCustomPropertyValue("url", url);
        }

        /// <summary>
        /// When no XT app id is found, FYZJUrl gets a message that is first passed through
        /// AdaptCollaborativeCloud. Otherwise the URL carries entryRole=xt and the trimmed app id.
        /// </summary>
        private void SetXTAppUrl(string formId, string formType, string acctid, string serviceHost)
        {
            string appid = string.Empty;
            var XTapp = this.Model.GetValue("FXTApp") as DynamicObject;
            if (XTapp != null && XTapp["FAppID"] != null)
            {
                appid = XTapp["FAppId"].ToString().Trim();
            }
            if (String.IsNullOrWhiteSpace(appid))
            {
                this.Model.SetValue("FYZJUrl", CollaborativeCloudServiceHelper.AdaptCollaborativeCloud(this.View.Context,
                    ResManager.LoadKDString("云之家轻应用ID为空，请到先云之家轻应用列表新增云之家轻应用。", "00215424030038475", SubSystemType.BOS)));
                return;
            }

            string url = string.Format(serviceHost + "xmobile/cloud.html?entryRole={0}&formId={1}&formType={2}&acctid={3}&appid={4}",
                             "xt", formId, formType, acctid, appid);

            this.Model.SetValue("FYZJUrl", url);
        }
        /// <summary>
        /// Needs two ids, checked in this order: the corporate id from GetDDCorpId, then the agent
        /// id of the selected FDDApp. The first one that is missing writes its message to FDDUrl
        /// and stops the method. For example, corpid c1 and agent 5 give
        /// ...entryRole=dd&amp;...&amp;corpid=c1&amp;agentid=5.
        /// </summary>
        private void SetDDAppUrl(string formId, string formType, string acctid, string serviceHost)
        {
            string corpid = GetDDCorpId();
            if (String.IsNullOrWhiteSpace(corpid))
            {
                this.Model.SetValue("FDDUrl", ResManager.LoadKDString("钉钉企业ID为空，请到钉钉集成配置中设置企业ID。", "00215424000005532", SubSystemType.BOS));
                return;
            }
            string agentId = string.Empty;
            var app = this.Model.GetValue("FDDApp") as DynamicObject;
            if (app != null && app["FAgentId"] != null)
            {
                agentId = app["FAgentId"].ToString().Trim();
            }
            if (String.IsNullOrWhiteSpace(agentId))
            {
                this.Model.SetValue("FDDUrl", ResManager.LoadKDString("钉钉应用ID为空，请到钉钉集成配置中设置H5微应用。", "00215424000005533", SubSystemType.BOS));
                return;
            }

            string url = string.Format(serviceHost + "xmobile/cloud.html?entryRole={0}&formId={1}&formType={2}&acctid={3}&corpid={4}&agentid={5}",
                   "dd", formId, formType, acctid, corpid, agentId);

            this.Model.SetValue("FDDUrl", url);
        }
        private void SetWWAppUrl(string formId, string formType, string acctid, string serviceHost)
        {
            string accid = GetWWCorpId();
            // No message is written here, because GetWWCorpId has already put its own message into
            // FWXUrl before returning empty.
            if (string.IsNullOrWhiteSpace(accid)) return;
            string appid = string.Empty;
            var app = this.Model.GetValue("FWXApp") as DynamicObject;
            if (app != null && app["FAgentId"] != null)
            {
                appid = app["FAgentId"].ToString().Trim();
            }
            if (String.IsNullOrWhiteSpace(appid))
            {
                this.Model.SetValue("FWXUrl", ResManager.LoadKDString("微信应用ID为空，请到企业微信集成配置中设置轻应用。", "00215424000005534", SubSystemType.BOS));
                return;
            }

            // The corporate id is sent as appid and the FWXApp agent id as agentid. Only this
            // builder trims the form id, form type and acctid.
            string url = string.Format(serviceHost + "xmobile/cloud.html?entryRole={0}&formId={1}&formType={2}&acctid={3}&appid={4}&agentid={5}",
                    "ww", formId.Trim(), formType.Trim(), acctid.Trim(), accid.Trim(), appid);
            this.Model.SetValue("FWXUrl", url);
        }
        /// <summary>
        /// Used when no link can be built at all, so every URL field shows the same reason.
        /// </summary>
        private void SetALLAppUrl(string value)
        {
            this.Model.SetValue("FYZJUrl", value);
            this.Model.SetValue("FDDUrl", value);
            this.Model.SetValue("FWXUrl", value);
            this.Model.SetValue("FDevUrl", value);
        }

        //取出钉钉企业ID，这儿的这个取法只能支持单应用
        private string GetDDCorpId()
        {
            QueryBuilderParemeter paras = new QueryBuilderParemeter();
            paras.FormId = "MOB_DDCorpInfo";
            paras.SelectItems.Add(new SelectorItemInfo("FCorpId"));
            paras.FilterClauseWihtKey = "FID = 10010";
            DynamicObjectCollection queryResults = QueryServiceHelper.GetDynamicObjectCollection(this.Context, paras, null);
            if (queryResults != null && queryResults.Count > 0 && queryResults[0][0] != null)
            {
                return queryResults[0][0].ToString();
            }
            return string.Empty;
        }

        //取出企业微信ID，这儿的这个取法只能支持单应用
        private string GetWWCorpId()
        {
            QueryBuilderParemeter paras = new QueryBuilderParemeter();
            paras.FormId = "MOB_WWCorpInfo";
            paras.SelectItems.Add(new SelectorItemInfo("FAccID"));
            paras.FilterClauseWihtKey = "FOFFICIALACCTYPE = 'Work'";
            DynamicObjectCollection queryResults = QueryServiceHelper.GetDynamicObjectCollection(this.Context, paras, null);

            //给个提示信息
            if (queryResults != null && queryResults.Count > 1)
            {
                this.Model.SetValue("FWXUrl", ResManager.LoadKDString("配置了多个企业微信，一个数据中心只能支持配置一个企业微信账号，请检查微信配置。",
                    "00215424000005528", SubSystemType.BOS));
                return string.Empty;
            }
            if (queryResults != null && queryResults.Count > 0 && queryResults[0][0] != null)
            {
                return queryResults[0][0].ToString();
            }
            this.Model.SetValue("FWXUrl", ResManager.LoadKDString("微信企业ID为空，请到企业微信集成配置中设置企业ID。", "00215424000005529", SubSystemType.BOS));
            return string.Empty;
        }
        #endregion
    }
}
