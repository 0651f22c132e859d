/*
 * Restricts a mobile user list to users who belong to organizations the current user may see.
 * PrepareFilterParameter reloads the user types and both organization lists, then builds a
 * comma-separated list of organization ids. With a custom FOrgId choice, only ids found in the
 * user's organizations are kept, or in the admin organizations for user type 2 outside lookup
 * mode; otherwise every permitted id is used. The result becomes an IN subquery on t_sec_userorg
 * that is ANDed onto the list filter.
 */
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List.PlugIn.Args;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
	/// <summary>
	/// 用户列表（基础资料）的组织隔离
	/// </summary>
	[Description("用户（基础资料）列表组织隔离")]
	public class UserOrgIsolation : AbstractMobileListPlugin
	{
		private List<UserType> _lstUserTypes;
		List<Organization> lstOrganizations;
		List<Organization> subAdminOrgs;

		public override void PrepareFilterParameter(FilterArgs e)
		{
			// This must run first because _lstUserTypes[0] and both organization lists are read
			// below, and it refreshes them on every call.
			InitializeContext();
			if (e.SortString == "")
			{
				e.SortString = "FPRIMARYGROUP.FName ASC,FName ASC";
			}
			var allOrg = string.Empty;
			// Sub-admin scoping applies only outside lookup mode, so user type 2 in a lookup falls
			// through to the general branches.
			bool isSubAdmin = (_lstUserTypes[0] == (UserType)2) && (!this.ListView.OpenParameter.IsLookUp);
			
			// When the list is opened from Org_OrgUserRoleMap, a custom organization choice is
			// ignored and the full permitted set is used.
			if (e.CustomFilter != null && !ObjectUtils.IsNullOrEmpty(e.CustomFilter["FOrgId"]) && !IsFromOrgUserMap())
			{
				allOrg = e.CustomFilter["FOrgId"].ToString();
				var lsSorg = new List<string>(allOrg.Split(','));
				if (_lstUserTypes[0] == (UserType)1 || _lstUserTypes[0] == (UserType)0)
				{
					// Walking backwards keeps RemoveAt from shifting indexes that are still to be
					// checked. For example, "100,200" with only 100 permitted leaves "100".
					for (int i = lsSorg.Count - 1; i >= 0; --i)
					{
						var isexist = lstOrganizations.Where(p => p.Id.ToString() == lsSorg[i]).Select(p => p.Id);
						if (isexist.Count() == 0)
						{
							lsSorg.RemoveAt(i);
						}
					}
					allOrg = string.Join(",", lsSorg);
					if (!ObjectUtils.IsNullOrEmpty(e.CustomFilter["FSelectAllOrg"]))
					{
						var selectAllOrg = Convert.ToBoolean(e.CustomFilter["FSelectAllOrg"]);
						if (selectAllOrg)
						{
							allOrg = string.Join(",", lstOrganizations.Select(p => p.Id));
						}
					}

				}
				else if (isSubAdmin)
				{
					for (int i = lsSorg.Count - 1; i >= 0; --i)
					{
						var isexist = subAdminOrgs.Where(p => p.Id.ToString() == lsSorg[i]).Select(p => p.Id);
						if (isexist.Count() == 0)
						{
							lsSorg.RemoveAt(i);
						}
					}
					allOrg = string.Join(",", lsSorg);
				}
				
				if(!ObjectUtils.IsNullOrEmpty(e.CustomFilter["FSelectAllOrg"]))
				{
					var selectAllOrg = Convert.ToBoolean(e.CustomFilter["FSelectAllOrg"]);
					if (selectAllOrg)
					{
						allOrg = string.Join(",", lstOrganizations.Select(p => p.Id));
						if (isSubAdmin)
						{
							allOrg = string.Join(",", subAdminOrgs.Select(p => p.Id));
						}
					}
				}
			}
			else
			{
				allOrg = string.Join(",", lstOrganizations.Select(p => p.Id));
				if (isSubAdmin)
				{
					allOrg = string.Join(",", subAdminOrgs.Select(p => p.Id));
				}
			}

			// Only entries that parse as long survive, so "100, x," becomes "100" before it is
			// placed in the SQL text.
			allOrg = string.Join(",", allOrg.Split(',').Select(s => s.Trim()).Where(s =>
			{
				long id;
				return long.TryParse(s, out id);
			}));
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(allOrg))
			{
				// This keeps the IN list from being empty, so the subquery stays valid when no ids
				// remain.
				allOrg = "-10";
			}
			var orgUserfilter = string.Format("FUserId IN(select distinct fuserid from t_sec_userorg where forgid in({0}))", allOrg);
			// For user type 1 with the select-all flag set, the organization restriction is
			// dropped entirely. Convert.ToBoolean returns false for a null flag, which keeps the
			// filter.
			if (_lstUserTypes[0] == (UserType)1 && e.CustomFilter != null)
			{
				var selectAllOrg = Convert.ToBoolean(e.CustomFilter["FSelectAllOrg"]);
				if (selectAllOrg)
				{
					orgUserfilter = string.Empty;
				}
			}
				// Joining with AND keeps any filter that is already present.
				e.FilterString = StringUtils.JoinFilterString(e.FilterString, orgUserfilter, "AND");
			base.PrepareFilterParameter(e);
		}
		private void InitializeContext()
		{
			_lstUserTypes = View.Model.UserTypes;
			GetOrgList();
		}
		private void GetOrgList()
		{
			lstOrganizations = PermissionServiceHelper.GetUserOrg(Context);
			subAdminOrgs = PermissionServiceHelper.GetUserAdminOrg(this.Context);
		}
		/// <summary>
		/// 是否从组织机构用户关系映射界面打开的用户列表
		/// </summary>
		/// <returns></returns>
		private bool IsFromOrgUserMap()
		{
			if (View != null
				&& View.ParentFormView != null
				&& View.ParentFormView.OpenParameter != null
				&& View.ParentFormView.OpenParameter.FormId == "Org_OrgUserRoleMap")
			{
				return true;
			}
			return false;
		}


	}
}
