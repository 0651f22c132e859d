/*
 * Formats each row of a mobile travel-application list. When data is bound, a weekday lookup table
 * is filled. For each row, the row's date then becomes a short month.day label and a weekday
 * label, and its document status picks the color of one field and the image of one layout. Row
 * formatting reads weekNames, so it depends on AfterBindData having run first.
 */
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.DataEntity.Serialization;
using Kingdee.BOS.List.Query;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.Query;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    public class TestTravelApply : AbstractMobileListPlugin
    {
        /// <summary>
        /// Maps each DayOfWeek to its short Chinese label; it stays empty until AfterBindData fills
        /// it.
        /// </summary>
        Dictionary<DayOfWeek, string> weekNames = new Dictionary<DayOfWeek, string>();
       
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Clearing first lets binding run again without Add throwing ArgumentException for a
            // duplicate key.
            weekNames.Clear();
            weekNames.Add(DayOfWeek.Monday, "周一");
            weekNames.Add(DayOfWeek.Tuesday, "周二");
            weekNames.Add(DayOfWeek.Wednesday, "周三");
            weekNames.Add(DayOfWeek.Thursday, "周四");
            weekNames.Add(DayOfWeek.Friday, "周五");
            weekNames.Add(DayOfWeek.Saturday, "周六");
            weekNames.Add(DayOfWeek.Sunday, "周日");
        }
       

        public override void OnFormatRowConditions(ListFormatConditionArgs args)
        {
            base.OnFormatRowConditions(args);

            // The cast throws InvalidCastException if the row is not a DynamicObjectDataRow.
            DynamicObject rowData = ((DynamicObjectDataRow)args.DataRow).DynamicObject;
            // 根据字段值设置前景色
            int fidentityid = Convert.ToInt32(rowData["fidentityid"]);

            // Convert.ToDateTime turns a null FDATE into DateTime.MinValue, which then shows as
            // "1.1". Month and day are not zero-padded, so month 3, day 5 gives "3.5".
            DateTime fdate = Convert.ToDateTime(rowData["FDATE"]);
            string date = fdate.Month + "." + fdate.Day;
            args.FormatConditions.Add(new MobileFormatCondition()
            {
                Key = "FLblDate",
                Value = date
            });
            //周一 周二 周三 周四 周五 周六 周日
            DayOfWeek week = fdate.DayOfWeek;
            // Throws KeyNotFoundException if AfterBindData has not yet filled the table.
            string weekName = weekNames[week];
            args.FormatConditions.Add(new MobileFormatCondition
            {
                Key = "FLblWeek",
                Value = weekName
            });
         
            // Status "C" and every other status get different fore colors for FMobileListField3
            // and different images for FFlowLayout111; a null status makes ToString throw.
            if (rowData["FDOCUMENTSTATUS"].ToString()== "C")
            {
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key = "FMobileListField3",
                    ForeColor = "255,255,0,0"
                });
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key = "FFlowLayout111",
                    ImageKey = "YesBtn.png",
                });
            }
            else
            {
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key = "FMobileListField3",
                    ForeColor = "255,32,167,0"
                });
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key = "FFlowLayout111",
                    ImageKey = "NoBtn.png",
                });
            }
        }




    }

   
}
