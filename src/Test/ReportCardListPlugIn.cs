/*
 * Fills sample period values into a mobile report's card list after new data is created. It stops
 * unless the form has the FMobileListViewEntity entity. With at least three rows, it writes date
 * spans and labels into rows 1 and 2. With at least four rows, it also fills row 3, including
 * amounts formatted with the region's number settings.
 */
using System;
using System.ComponentModel;

using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("报表卡片式列表")]
    public class ReportCardListPlugIn : AbstractMobilePlugin
    {
        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);
            Entity listEntity = this.View.BusinessInfo.GetEntity("FMobileListViewEntity");
            if (null == listEntity)
            {
                return;  //非报表形式，不处理
            }

            // Row indexes are zero-based, so row 0 is never touched. The checks below guard the
            // writes to indexes 2 and 3.
            int rowCount = this.View.Model.GetEntryRowCount(listEntity.Key);
            if (rowCount < 3)
            {
                return ;
            }
            this.View.Model.SetValue("FSpanDate", "03.26-03.30",1);
            this.View.Model.SetValue("FSpanDateName", "本周", 1);

            this.View.Model.SetValue("FSpanDate", "03.01-03.30", 2);
            this.View.Model.SetValue("FSpanDateName", "本月", 2);
            if (rowCount < 4)
            {
                return;
            }

            this.View.Model.SetValue("FSpanDate", "03.01-03.30", 3);
            this.View.Model.SetValue("FSpanDateName", "本大爷", 3);
            var numberFormatInfo = this.View.Context.Region.NumberFormat;
            this.View.Model.SetValue("FIncome", 12300000000L.ToString("N", numberFormatInfo), 3);
            this.View.Model.SetValue("FPay", 456000000.ToString("C", numberFormatInfo), 3);
            this.View.Model.SetValue("FNetBalance", 789000000.ToString("C", numberFormatInfo), 3);
        }
    }
}
