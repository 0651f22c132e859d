/*
 * Fills the mobile list entry with five fixed expense labels and amount strings each time the
 * model data is created. The entry is cleared first, then one row per dictionary pair is added
 * inside a BeginIniti/EndIniti bracket, and the view is refreshed at the end.
 */
using Kingdee.BOS.Business.PlugIn.Args;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business 
{
    [Description("差旅费报销明细")]
    public class TestMobileTraVelExpInfo : AbstractMobilePlugin
    {
        public override void AfterCreateModelData(EventArgs e)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("机票", "￥2910.00");
            param.Add("往返机场交通", "￥185.00");
            param.Add("长途交通", "￥250.00");
            param.Add("市内交通", "￥50.00");
            param.Add("住宿", "￥2350.00");
            this.View.Model.DeleteEntryData("FMobileListViewEntity");
            // Detail is the row collection of the entry that CreateNewEntryRow adds to. Because
            // the entry was cleared above, the row added on each pass sits at index count, where
            // FTEXT4 gets the label and FText5 gets the amount.
            DynamicObjectCollection Detail = Model.DataObject["MobileListViewEntity"] as DynamicObjectCollection;
            Model.BeginIniti();
            int count = 0;
            foreach (KeyValuePair<string, string> item in param)
            {
                this.View.Model.CreateNewEntryRow("FMobileListViewEntity");
                Detail[count]["FTEXT4"] = item.Key;
                Detail[count]["FText5"] = item.Value;
                count++;
            }
            Model.EndIniti();
            this.View.UpdateView();
        }
    }
}
