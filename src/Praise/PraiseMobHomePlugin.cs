/*
 * Builds a mobile praise list. When new data is created it loads every MOB_PraiseBillInfo record
 * without a filter and clears the list entity. It then copies each record into a new row: key,
 * name of the user who praised, name of the praised user, time and remarks. Finally it resets
 * paging to the first page and refreshes the list. Two buttons open further forms, the ranking and
 * the user's own praises.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Praise
{
    /// <summary>
    /// 点赞插件
    /// </summary>
    public class PraiseMobHomePlugin : AbstractMobilePlugin
    {
        //移动表单指令执行的单据为明细列表界面的数据点赞，可进入查看具体的界面UI
        private const string formId = "MOB_PraiseBillInfo";
        /// <summary>
        /// Records loaded by GetPraiseDatas, one per list row in the same order.
        /// </summary>
        private DynamicObject[] praiseInfos;
        /// <summary>
        /// Business info of the praise form, loaded in GetPraiseDatas together with the records.
        /// </summary>
        private BusinessInfo _businessInfo;

        #region 必要操作，如果要新开一个菜单，请继承以下方法
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            // Loading must come first because the loop below reads praiseInfos; it runs again on
            // each new-data event.
            GetPraiseDatas();
            // Clearing the entry makes the rows appended in the loop start at index 0, so
            // dataRowItems[i] is the row created for praiseInfos[i].
            Model.DeleteEntryData("FMobileListViewEntity");
            if (this.praiseInfos != null)
            {
                // The entry collection is reached by the key without the leading F; rows added by
                // CreateNewEntryRow show up in it.
                DynamicObjectCollection dataRowItems = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
                var entryEntity = View.Model.BusinessInfo.GetEntity("FMobileListViewEntity");
                DynamicObjectType type = entryEntity.DynamicObjectType;
                var pkField = string.Empty;
                if (this.praiseInfos.Count() > 0)
                {
                    // The key name is taken from the first record and used for all of them, since
                    // every record comes from the same form.
                    pkField = this.praiseInfos.FirstOrDefault().DynamicObjectType.PrimaryKey.Name;
                }
                this.Model.BeginIniti();
                for (int i = 0; i < this.praiseInfos.Count(); i++)
                {
                    View.Model.CreateNewEntryRow("FMobileListViewEntity");
				    // The source key must convert to Int64; a non-numeric key throws here.
				    dataRowItems[i][type.PrimaryKey.Name] = Convert.ToInt64(this.praiseInfos[i][pkField]);
                    var praiseUser = this.praiseInfos[i]["FPraiseUser"] as DynamicObject;
                    // The praise user and the praised user are reference objects; only their
                    // FUserName is copied into the list text, and a missing user gives empty text.
                    dataRowItems[i]["FPraiseUser"] = Convert.ToString(praiseUser?["FUserName"]);
                    var byPraiseUser = this.praiseInfos[i]["FByPraiseUser"] as DynamicObject;
                    dataRowItems[i]["FByPraiseUser"] = Convert.ToString(byPraiseUser?["FUserName"]);
                    // A null time converts to DateTime.MinValue rather than throwing.
                    dataRowItems[i]["FDatetime"] = Convert.ToDateTime(this.praiseInfos[i]["FDatetime"]);
                    dataRowItems[i]["FRemarks"] = Convert.ToString(this.praiseInfos[i]["FRemarks"]);
                }
                this.Model.EndIniti();
            }
            // Paging goes back to the first page so the reloaded list is shown from its start.
            IEntryState entryState = this.View.GetEntryState("FMobileListViewEntity");
            entryState.CurrentPageIndex = 0;
            View.UpdateView("FMobileListViewEntity");

        }
        private void GetPraiseDatas()
        {
            // A null filter loads all records of the praise form.
            this.praiseInfos = BusinessDataServiceHelper.Load(Context, formId, null);
            // If the metadata is not FormMetadata, the as-cast yields null and reading
            // BusinessInfo throws.
            this._businessInfo = (MetaDataServiceHelper.Load(Context, formId, true) as FormMetadata).BusinessInfo;
        }
        #endregion 结束

        /// <summary>
        /// 点赞
        /// </summary>
        /// <param name="e"></param>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            //排行榜
            if (StringUtils.EqualsIgnoreCase(e.Key, "FbtnPraise2"))
            {
                //打开弹出单据表单界面
                var para = new MobileShowParameter();
                // The ranking button opens MOB_PraiseRanking as a new mobile form.
                para.FormId = "MOB_PraiseRanking";//这里为按钮关联出来的界面
                this.View.ShowForm(para);
            }
            //点赞
            if (StringUtils.EqualsIgnoreCase(e.Key, "FbtnPraise3"))
            {
                //打开弹出单据表单界面
                var para = new MobileShowParameter();
                // The praise button opens MOB_MyPraiseing.
                para.FormId = "MOB_MyPraiseing";
                this.View.ShowForm(para);
            }
        }
    }
}
