/*
 * Prepares the official account type combo of this configuration bill. For a new bill, it replaces
 * FOfficialAccType's items with the ServiceAccount and SubscriptionAccount members of
 * WeiXinOfficialAccountType and selects ServiceAccount. For a bill opened for editing, it disables
 * the combo so the saved type cannot change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    [Description("微信集成配置")]
    public class WXListEdit : AbstractBillPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            if(this.View.OpenParameter.Status == OperationStatus.ADDNEW)
            {
                ComboFieldEditor comboctl = this.View.GetControl<ComboFieldEditor>("FOfficialAccType");
                List<EnumItem> items = new List<EnumItem>();
                EnumItem item = new EnumItem();
                // Value and EnumId both hold the enum member's name, so the stored field value is
                // that name text, for example ServiceAccount.
                item.Value = Core.Objects.WeiXin.WeiXinOfficialAccountType.ServiceAccount.ToString();
                item.EnumId = Core.Objects.WeiXin.WeiXinOfficialAccountType.ServiceAccount.ToString();
                item.Caption = new LocaleValue("服务号");
                items.Add(item);

                item = new EnumItem();
                item.Value = Core.Objects.WeiXin.WeiXinOfficialAccountType.SubscriptionAccount.ToString();
                item.EnumId = Core.Objects.WeiXin.WeiXinOfficialAccountType.SubscriptionAccount.ToString();
                item.Caption = new LocaleValue("订阅号");
                items.Add(item);
                comboctl.SetComboItems(items);
                // The first item, ServiceAccount, becomes the default for a new bill.
                this.Model.SetValue("FOfficialAccType",items.First().Value);
            }
            // Statuses other than ADDNEW and EDIT leave the combo untouched.
            if (this.View.OpenParameter.Status == OperationStatus.EDIT)
            {
                ComboFieldEditor comboctl = this.View.GetControl<ComboFieldEditor>("FOfficialAccType");
                comboctl.Enabled = false;
                this.View.UpdateView("FOfficialAccType");
            }
        }
    }
}
