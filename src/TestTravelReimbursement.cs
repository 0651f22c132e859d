/*
 * Fills the mobile reimbursement form's list entity with three fixed rows of item names and
 * amounts when the form's model is created, replacing any rows it already held, then refreshes
 * that entity on the view.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata.MobileElement;
using Kingdee.BOS.DataEntity.Serialization;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("移动出差报销测试插件")]
    public class TestTravelReimbursement : AbstractMobilePlugin
    {

        #region AbstractMobilePlugin
        /// <summary>
        /// 创建新界面模型时用于界面初始化
        /// </summary>
        /// <param name="e"></param>
        public override void AfterCreateModelData(EventArgs e)
        {
            #region 基础信息
            // 定义用于显示基础信息的数组
            // using System; EventArgs引入
            var itemsArr = new string[] { "机票", "往返机场交通", "长途交通" };
            var expsArr = new string[] { "￥2910.00", "￥185.00", "￥250.00" };
            #endregion

            base.AfterCreateModelData(e);
            // 删除用于显示基础数据的一行 using Kingdee.BOS.Core.DynamicForm; View引入
            View.Model.DeleteEntryData("FMobileListViewEntity");
            // The loop writes to mdEntryRows[i] right after creating row i, so it relies on the
            // emptied collection gaining exactly one row per CreateNewEntryRow call.
            var mdEntryRows = this.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
            
            View.Model.BeginIniti();
            // 循环插入n行
            for (int i = 0; i < 3; i++)
            {

                // The loop count of 3 must not exceed the length of itemsArr or expsArr, or
                // indexing them throws IndexOutOfRangeException.
                View.Model.CreateNewEntryRow("FMobileListViewEntity");
                // 为新插入的行赋值
                mdEntryRows[i]["Items"] = itemsArr[i];
                mdEntryRows[i]["Expense"] = expsArr[i];

            }
            View.Model.EndIniti();
            // Refreshes the entity on the view only after all rows have been written in the model.
            View.UpdateView("FMobileListViewEntity");
           
        }
        #endregion
    }
}
