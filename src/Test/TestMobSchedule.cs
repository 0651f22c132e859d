/*
 * Holds two demo mobile plugins and a data class. TestMobSchedule puts the same 24 marker strings
 * on the FCalendar control after data binding and again on a calendar button click, and opens a
 * week form for a clicked cell that carries a date. TestMyScheme builds three fixed Good records
 * and writes one list row per record. It collects two image format conditions per row in a shared
 * field and hands them to the list control once every row exists.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.PlugIn.Web;
using Kingdee.BOS.Core;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Mobile.Metadata;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test 
{
    [Description("我的日程插件")]
    public class TestMobSchedule : AbstractMobilePlugin
    {
        /// <summary>
        /// Rebuilds the same marker list that AfterBindData uses, so a calendar button click hands
        /// FCalendar the identical 24 markers again.
        /// </summary>
        public override void CalendarViewButtonClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewButtonClick(e);
            // Four strings per month over six consecutive months, 24 in all, each written as
            // year-month-day.
            List<string> markers = new List<string>();
            markers.Add("2014-03-02");
            markers.Add("2014-03-12");
            markers.Add("2014-03-22");
            markers.Add("2014-03-30");
            markers.Add("2014-04-02");
            markers.Add("2014-04-12");
            markers.Add("2014-04-22");
            markers.Add("2014-04-30");
            markers.Add("2014-05-02");
            markers.Add("2014-05-12");
            markers.Add("2014-05-22");
            markers.Add("2014-05-30");
            markers.Add("2014-06-02");
            markers.Add("2014-06-12");
            markers.Add("2014-06-22");
            markers.Add("2014-06-30");
            markers.Add("2014-07-02");
            markers.Add("2014-07-12");
            markers.Add("2014-07-22");
            markers.Add("2014-07-30");
            markers.Add("2014-08-02");
            markers.Add("2014-08-12");
            markers.Add("2014-08-22");
            markers.Add("2014-08-30");
            this.View.GetControl<CalendarView>("FCalendar").AddMarkers(markers);
        }
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            List<string> markers = new List<string>();
            markers.Add("2014-03-02");
            markers.Add("2014-03-12");
            markers.Add("2014-03-22");
            markers.Add("2014-03-30");
            markers.Add("2014-04-02");
            markers.Add("2014-04-12");
            markers.Add("2014-04-22");
            markers.Add("2014-04-30");
            markers.Add("2014-05-02");
            markers.Add("2014-05-12");
            markers.Add("2014-05-22");
            markers.Add("2014-05-30");
            markers.Add("2014-06-02");
            markers.Add("2014-06-12");
            markers.Add("2014-06-22");
            markers.Add("2014-06-30");
            markers.Add("2014-07-02");
            markers.Add("2014-07-12");
            markers.Add("2014-07-22");
            markers.Add("2014-07-30");
            markers.Add("2014-08-02");
            markers.Add("2014-08-12");
            markers.Add("2014-08-22");
            markers.Add("2014-08-30");
            this.View.GetControl<CalendarView>("FCalendar").AddMarkers(markers);
        }

        public override void CalendarViewCellClick(CalendarViewClickEventArgs e)
        {
            base.CalendarViewCellClick(e);
            var calendarDate = e.CalendarDate;

            // A cell click that carries no date (null or empty) opens nothing.
            if (ObjectUtils.IsNullOrEmpty(calendarDate)) 
            {
                return;
            }

            // The clicked date reaches BOS_MOB_CalendarWeek through CustomParams under the key
            // calendarDate, and ParentPageId ties the new form to this page.
            MobileShowParameter parameter = new MobileShowParameter();
            parameter.FormId = "BOS_MOB_CalendarWeek";
            parameter.ParentPageId = this.View.PageId;
            parameter.CustomParams.Add("calendarDate", calendarDate);
            this.View.ShowForm(parameter);
        }
    }   

    [Description("我的方案列表")]
    public class TestMyScheme : AbstractMobilePlugin 
    {
        /// <summary>
        /// Shared by AfterCreateModelData and SetStateImg, which both append to it. The whole list
        /// is passed to setFormat after every row has been written.
        /// </summary>
        private List<MobileFormatCondition> formatCondition = new List<MobileFormatCondition>();
        public override void AfterCreateModelData(EventArgs e)
        {
            base.AfterCreateModelData(e);
            List<Good> goods = GetGoods();

            this.View.Model.DeleteEntryData("FMobileListViewEntity");

            DynamicObjectCollection Detail = View.Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
            // Cleared before rebuilding, so conditions from an earlier model creation do not pile
            // up beside the new ones.
            formatCondition.Clear();
            View.Model.BeginIniti();

            for (int i = 0; i < goods.Count; i++)
            {
                // The entry was emptied above, so the row created on pass i is Detail[i].
                this.View.Model.CreateNewEntryRow("FMobileListViewEntity");
                Detail[i]["Name"] = Convert.ToString(goods[i].Name);
                Detail[i]["Size"] = Convert.ToString(goods[i].Size);
                Detail[i]["Price"] = Convert.ToString(goods[i].Price);
                // A positive quantity is shown with a leading space, so Number 100 gives " 100".
                // Zero or a negative value shows a fixed text instead of the number.
                Detail[i]["Num"] = goods[i].Number > 0 ? " " + Convert.ToString(goods[i].Number) : " 数量";
                SetStateImg(goods, i);
                // Format rows are one-based, so the good at i = 0 is formatted as Row 1. Each good
                // adds two conditions, its state image first and then this product image, which
                // gives six conditions for the three goods.
                formatCondition.Add(new MobileFormatCondition() { Key = "FImgShow", ImageKey = Convert.ToString(goods[i].Image), Row = i + 1 });
            }

            View.Model.EndIniti();
            // The collected conditions are handed to the list control only after EndIniti, when
            // every row they name has been created.
            View.GetControl<MobileListViewControl>("FMobileListViewEntity").setFormat(formatCondition);
            this.View.UpdateView();
        }

        public override void EntityRowClick(EntityRowClickEventArgs e)
        {
            base.EntityRowClick(e);
        }

        /// <summary>
        /// Chooses select.png when the good's State is 1 and unSelect.png for any other value, and
        /// records the choice as the FImgState condition for one-based row i + 1.
        /// </summary>
        private void SetStateImg(List<Good> goods, int i) 
        {
            string ImgStr = "unSelect.png";

            if (goods[i].State == 1)
            {
                ImgStr = "select.png";
            }

            formatCondition.Add(new MobileFormatCondition() { Key = "FImgState", ImageKey = Convert.ToString(ImgStr), Row = i + 1 });
        }

        /// <summary>
        /// Returns three fixed goods. Traced through the loop, the first shows quantity 100 with
        /// select.png, the second shows the fixed text with select.png, and the third shows the
        /// fixed text with unSelect.png.
        /// </summary>
        private List<Good> GetGoods()
        {
            List<Good> goods = new List<Good>();

            goods.Add(new Good()
            {
                Name = "椰果245ml(001.001.001)",
                Size = "245ml × 10PCS",
                Price = "￥35.00",
                Number = 100,
                State = 1,
                Image = "yenai001.png"
            });

            goods.Add(new Good()
            {
                Name = "椰果245ml(001.001.003)",
                Size = "245ml × 10PCS",
                Price = "￥45.00",
                Number = 0,
                State = 1,
                Image = "yenai003.png"
            });

            goods.Add(new Good()
            {
                Name = "果冻草莓味(001.001.003)",
                Size = "245ml × 10PCS",
                Price = "￥55.00",
                Number = 0,
                State = 0,
                Image = "guodong.png"
            });

            return goods;
        }
    }

    /// <summary>
    /// Number decides whether a quantity or the fixed text is shown, and State picks the state
    /// image. Id is not assigned by GetGoods and stays 0.
    /// </summary>
    public class Good
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public string Price { get; set; }
        public int Number { get; set; }
        public int State { get; set; }
        public string Image { get; set; }
    }
}
