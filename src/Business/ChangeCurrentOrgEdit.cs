/*
 * Mobile plug-in that lists the user's organizations, sorted by number, in the
 * FMobileListViewEntity entry and preselects the current one. Picking an organization replaces the
 * context's current organization. _orgList holds the organizations in the same order as the entry
 * rows, so an index maps directly to an organization. Each switch also saves the organization id
 * as the user's LoginOrgValue parameter.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.ServiceHelper;

using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.Linq;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("移动组织切换插件")]
    public  class ChangeCurrentOrgEdit : Mobile.PlugIn.AbstractMobilePlugin
    {
      List<Organization> _orgList = new List<Organization>();


        public override void AfterCreateNewData(EventArgs e)
        {
            this.BindOrgList();
        }

        private void BindOrgList()
        {
            _orgList = PermissionServiceHelper.GetUserOrg(this.View.Context)
                .OrderBy(o => o.Number).ToList();
            // Row 0 stays selected if the current organization is not in the list.
            int selectRow = 0;
            foreach (var org in _orgList)
            {                                
                // The row count taken before creating a row is the new row's index; for example,
                // the third organization goes into row 2.
                int row = Model.GetEntryRowCount("FMobileListViewEntity");
                Model.CreateNewEntryRow("FMobileListViewEntity");
                Model.SetValue("FNumber", org.Number, row);
                Model.SetValue("FName", org.Name, row);
                if (org.Id == Context.CurrentOrganizationInfo.ID)
                    selectRow = row;
            }
            this.View.GetControl<MobileListViewControl>("FMobileListViewEntity").SetSelectRows(new int[] { selectRow });
        }                       

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            int index;
            // Only a MenuKey that names a listed organization switches to it.
            if (Int32.TryParse(e.MenuKey, out index) && index >= 0 && index < this._orgList.Count)
            {
                var currentOrg = this._orgList[index];
                SetCurrentOrg(currentOrg);
            }
           
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            if (e.Row > 0)
            {
                var currentOrg = this._orgList[e.Row - 1];
                SetCurrentOrg(currentOrg);
            }

        }

        private void SetCurrentOrg(Organization org)
        {
            // Replaces the context's current organization with the picked one's id, name, function
            // ids and accounting organization type.
            View.Context.CurrentOrganizationInfo = new Kingdee.BOS.OrganizationInfo
            {
                ID = org.Id,
                Name = org.Name,
                FunctionIds = org.FunctionIds,
                AcctOrgType = org.AcctOrgType
            };

            //保存上一次登录组织
            UserParamterServiceHelper.Save(this.Context, "LoginOrgValue", this.Context.UserId, org.Id.ToString(), "", true);
        }


    }
}
