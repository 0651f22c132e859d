/*
 * Fills a mobile list entity with four demo rows, both after the form's data is bound and whenever
 * the button keyed "FButton" is clicked. Both paths go through SetAccessorys. It writes an
 * attachment list, serialized to JSON, into FFileUpdate for rows 0 to 2. Each row also gets a
 * caption and an icon file name. Row 3 gets only the caption and icon.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.The3rdParty.MiPush;
using Kingdee.BOS.The3rdParty.MiPush.Options;
using System.ComponentModel;
using Kingdee.BOS.Workflow.Models;
using Kingdee.BOS.Mobile.PlugIn.ViewModel;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Business.Bill.Args;
using Kingdee.BOS.Util;
using System.Dynamic;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    /// <summary>
    /// 测试移动列表附件插件
    /// </summary>
    [Description("移动列表附件测试")]
    public class TestMobilelistAccessoryEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// The base binding runs first, so the demo rows are written after the form's own data has
        /// been bound.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            SetAccessorys();
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);

            // The key is compared without regard to case, so "fbutton" also matches; clicks on any
            // other button change nothing here.
            if (e.Key.Equals("FButton", StringComparison.InvariantCultureIgnoreCase))
            {
                // Because the entity is emptied and rebuilt each time, repeated clicks leave the
                // list at four rows rather than growing it.
                SetAccessorys();
            }
        }

        private void SetAccessorys()
        {
            // Paired with EndIniti at the end of the method; every row write and the view refresh
            // happen between the two calls.
            Model.BeginIniti();

            // Creates the four rows that indexes 0 to 3 below write into; writing a fifth index
            // needs a larger count here. The rows of an earlier fill are removed first.
            View.Model.DeleteEntryData("FMobileListViewEntity");
            View.Model.BatchCreateNewEntryRow("FMobileListViewEntity", 4);

            #region 客户活动
            // One list object is reused for rows 0 to 2; each row is turned into a JSON string
            // before the list is cleared, so later changes to the list do not reach rows already
            // written.
            var accessoryFileDatas = new List<File>();
            accessoryFileDatas.Add(new File() { Name = "1.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "2.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "3.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "4.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "5.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "6.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "7.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "8.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "9.jpg", Type = "jpg" });
            // FormId is taken from the current form and BillId is the fixed "Test001", so the
            // three rows differ only in their Data list.
            var updateData = new AccessoryData()
            {
                FormId = this.View.BusinessInfo.GetForm().Id,
                BillId = "Test001",
                Data = accessoryFileDatas
            };
            // The last argument is the row index. The caption on the next line is a literal and is
            // not computed from the list, so it must be edited by hand if the file list changes.
            View.Model.SetValue("FFileUpdate", updateData.ToJsonString(), 0);
            View.Model.SetValue("FText", "共有9张照片", 0);
            View.Model.SetValue("FImgField", "bluePlus.png", 0);
            #endregion
            #region 客户级别
            // Without this Clear, row 1 would receive the nine earlier names followed by these
            // five, fourteen files in all.
            accessoryFileDatas.Clear();
            accessoryFileDatas.Add(new File() { Name = "3.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "4.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "6.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "7.jpg", Type = "jpg" });
            accessoryFileDatas.Add(new File() { Name = "8.jpg", Type = "jpg" });
            updateData = new AccessoryData()
            {
                FormId = this.View.BusinessInfo.GetForm().Id,
                BillId = "Test001",
                Data = accessoryFileDatas
            };
            View.Model.SetValue("FFileUpdate", updateData.ToJsonString(), 1);
            View.Model.SetValue("FImgField", "cusType.png", 1);
            View.Model.SetValue("FText", "共有5张照片", 1);
            #endregion
            #region 客户类型
            // Cleared again so row 2 gets just the single file "5.jpg".
            accessoryFileDatas.Clear();
            accessoryFileDatas.Add(new File() { Name = "5.jpg", Type = "jpg" });
            updateData = new AccessoryData()
            {
                FormId = this.View.BusinessInfo.GetForm().Id,
                BillId = "Test001",
                Data = accessoryFileDatas
            };
            View.Model.SetValue("FFileUpdate", updateData.ToJsonString(), 2);
            View.Model.SetValue("FImgField", "cusLevel.png", 2);
            View.Model.SetValue("FText", "共有1张照片", 2);
            #endregion
            #region 拜访计划（没有附件）
            // No FFileUpdate value is set for this row, so it carries only an icon and a caption.
            View.Model.SetValue("FImgField", "bluePoint.png", 3);
            View.Model.SetValue("FText", "共有0张照片", 3);
            #endregion
            // The entity is refreshed once, after all four rows hold their values.
            View.UpdateView("FMobileListViewEntity");

            Model.EndIniti();
        }
    }
}
