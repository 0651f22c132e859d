/*
 * Colors the FMobileBillStatus field of each mobile list row by the row's FDOCUMENTSTATUS. Status
 * "C" gets the red color string, and every other status gets the green one.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("销售业务圈改变单据状态颜色插件")]
    public class TestSaleBusiness : AbstractMobileListPlugin
    {
        public override void OnFormatRowConditions(ListFormatConditionArgs args)
        {
            base.OnFormatRowConditions(args);
            var data = args.DataRow.DynamicObject;
            // ToString is called on the raw field value, so a null status throws here. The
            // comparison is exact and case-sensitive.
            if (data["FDOCUMENTSTATUS"].ToString() == "C")
            {
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key= "FMobileBillStatus",
                    ForeColor = "255,255,0,0"//红色
                });
            }
            else
            {
                //绿色
                args.FormatConditions.Add(new MobileFormatCondition
                {
                    Key = "FMobileBillStatus",
                    ForeColor = "255,32,167,0"
                });
            }
        }
    }
}
