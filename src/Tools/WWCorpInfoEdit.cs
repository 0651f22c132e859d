/*
 * Opens the single WeChat Work account record for editing. OnInitialize counts MOB_WWCorpInfo rows
 * of the WeChatWork account type. GetWWCorpInfoCount also stores the FID in _pk when exactly one
 * row exists; OnInitialize then uses it to open that record in edit mode, and BeforeSave writes it
 * as the key. With more than one row, an error message is shown and the form closes once it is
 * confirmed; with none, the bill opens as new.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    [Description("企业微信集成配置")]
    public class WWCorpInfoEdit : AbstractBillPlugIn
    {
        public override void OnInitialize(InitializeEventArgs e)
        {
            int wwCorpInfoCount = this.GetWWCorpInfoCount();
            if (wwCorpInfoCount > 1)
            {
                string message = ResManager.LoadKDString("存在多个企业微信，请进入微信公众列表页面，删除并仅保留一个！", "00215424000005547", SubSystemType.BOS);
                base.View.ShowMessage(message, MessageBoxOptions.OK, delegate (MessageBoxResult result)
                {
                    base.View.Close();
                }, string.Empty, MessageBoxType.Error);
            }
            else if (wwCorpInfoCount == 1)
            {
                e.Paramter.Status = OperationStatus.EDIT;
                ((BillOpenParameter)e.Paramter).PkValue = this._pk;
            }
            base.View.SetFormTitle(base.View.BillBusinessInfo.GetForm().Name);
        }

        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            base.Model.DataObject[0] = this._pk;
        }

        private int GetWWCorpInfoCount()
        {
            QueryBuilderParemeter queryParameter = new QueryBuilderParemeter();
            queryParameter.FormId = "MOB_WWCorpInfo";
            queryParameter.SelectItems.Add(new SelectorItemInfo("FID"));
            // The filter compares FOfficialAccType with the enum member's name as quoted text.
            queryParameter.FilterClauseWihtKey = "FOfficialAccType = '" + WeiXinOfficialAccountType.WeChatWork.ToString() + "'";
            DynamicObjectCollection rows = QueryServiceHelper.GetDynamicObjectCollection(base.Context, queryParameter, null);
            if (rows.Count == 1)
            {
                this._pk = Convert.ToInt32(rows[0]["FID"]);
            }
            return rows.Count;
        }

        /// <summary>
        /// Holds the FID found by GetWWCorpInfoCount; it keeps its default of 0 when zero or
        /// several rows exist.
        /// </summary>
        private int _pk;
    }
}
