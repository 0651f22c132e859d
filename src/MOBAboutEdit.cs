/*
 * Personal-center mobile form plug-in. On new data it fills fields with the current user, host,
 * data center, locale and version, and loads the user's avatar key. The FCurrOrg picker is limited
 * to the user's organizations. A non-empty pick changes the session's current organization and
 * saves it as the user's login organization parameter. The FImgAPM button opens another mobile
 * form as a child page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using Kingdee.BOS;
using Kingdee.BOS.Business.PlugIn;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Upgrade.Upgrade_V80;
using Kingdee.BOS.Logging;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.ServiceHelper.YunZhiJia;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("个人中心插件")]
    public class MOBAboutEdit : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            // FUser is set by ID, and the other fields are set by value from the current context
            // and request.
            Model.SetItemValueByID("FUser", Context.UserId);
            Model.SetValue("FHost", HttpContext.Current.Request.Url.Host);
            Model.SetValue("FDataCenter", Context.DataCenterName);
            Model.SetValue("FLanguage", Context.UserLocale.DisplayName);
            Model.SetValue("FVersion", Context.DisplayVersion);

            var userIds = new List<int>();
            userIds.Add((int)Context.UserId);
            // The avatar lookup takes a list of user IDs, and its result is read by the user ID as
            // a string.
            var imgKeys = YunZhiJiaAccessServiceHelper.GetPersonImgsByUserIds(Context, userIds, null);
            if (imgKeys != null)
            {
                // The image key is pushed to FUserImg only when the result exists and has an entry
                // for this user.
                if (imgKeys.Get(Context.UserId.ToString()) != null)
                {
                    var imgKey = imgKeys.Get(Context.UserId.ToString()).ToString();
                    View.GetControl("FUserImg").SetCustomPropertyValue("imageKey", imgKey);
                }
            }
        }

        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            var orgIds = PermissionServiceHelper.GetUserOrg(View.Context).Select(o => o.Id).ToList();
            // For example, organizations 1 and 100006 give the filter "FOrgID in (1,100006)".
            e.ListFilterParameter.Filter = string.Format(@"FOrgID in ({0})", string.Join(",", orgIds));
        }

        public override void AfterF7Select(AfterF7SelectEventArgs e)
        {
            // An empty FCurrOrg pick is cancelled, and SetCurrentOrg throws when FCurrOrg holds no
            // object.
            if (StringUtils.EqualsIgnoreCase(e.FieldKey, "FCurrOrg") && (e.SelectRows == null || e.SelectRows.Count == 0))
            {
                e.Cancel = true;
            }
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FCurrOrg"))
            {
                SetCurrentOrg();
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FImgAPM"))
            {
                MobileShowParameter pam = new MobileShowParameter();
                pam.FormId = "Mob_APMMonitor";
                pam.ParentPageId = View.PageId;
                View.ShowForm(pam);
            }
        }

        private void SetCurrentOrg()
        {
            DynamicObject org = this.Model.GetValue("FCurrOrg") as DynamicObject;
            if (org == null)
            {
                throw new KDException("MobileBOS", "Organization is null.");
            }

            // Replaces the session's current organization, taking the ID from the first property
            // of the org object and the function IDs from OrgFunctions.
            this.View.Context.CurrentOrganizationInfo = new OrganizationInfo
            {
                ID = Convert.ToInt64(org[0]),
                Name = org["Name"].ToString(),
                FunctionIds = GetOrgFunctionIds(org),
                AcctOrgType = org["AcctOrgType"].ToString()
            };

            // Persists the chosen org ID under LoginOrgValue for this user, after the context has
            // been updated.
            UserParamterServiceHelper.Save(this.Context, "LoginOrgValue", this.Context.UserId, org[0].ToString());
        }

        private static List<long> GetOrgFunctionIds(DynamicObject org)
        {
            // OrgFunctions is a comma-separated ID string, so "101,102" gives [101, 102], and each
            // piece must parse as a long.
            var functions = org["OrgFunctions"].ToString();
            var functionIds = functions.Split(',');
            return functionIds.Select(t => Convert.ToInt64(t)).ToList();
        }
    }

}
