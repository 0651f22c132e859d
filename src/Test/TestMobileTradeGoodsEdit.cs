/*
 * After data binding, fills the attachment field with nine fixed jpg entries. The file list is
 * wrapped in AccessoryData with this form's id and the bill id Test001, serialized to a JSON
 * string and stored in FAccessoryField. Only that field is then refreshed.
 */
using Kingdee.BOS.Business.PlugIn.Args;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("商品详情测试")]
    public class TestMobileTradeGoodsEdit : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e); 
            SetAccessorys();
        }

        private void SetAccessorys() 
        {
            // The write is bracketed by BeginIniti and EndIniti, the same pairing the other
            // plugins here use around bulk model changes.
            this.Model.BeginIniti();
            var fileList = new List<File>();
            var pic1 = new File() { Name = "1.jpg", Type = "jpg", };
            var pic2 = new File() { Name = "2.jpg", Type = "jpg", };
            var pic3 = new File() { Name = "3.jpg", Type = "jpg", };
            var pic4 = new File() { Name = "4.jpg", Type = "jpg", };
            var pic5 = new File() { Name = "5.jpg", Type = "jpg", };
            var pic6 = new File() { Name = "6.jpg", Type = "jpg", };
            var pic7 = new File() { Name = "7.jpg", Type = "jpg", };
            var pic8 = new File() { Name = "8.jpg", Type = "jpg", };
            var pic9 = new File() { Name = "9.jpg", Type = "jpg", };

            fileList.Add(pic1);
            fileList.Add(pic2);
            fileList.Add(pic3);
            fileList.Add(pic4);
            fileList.Add(pic5);
            fileList.Add(pic6);
            fileList.Add(pic7);
            fileList.Add(pic8);
            fileList.Add(pic9);
            
            // FormId is read from the view's business info at run time, so the data is labelled
            // with whatever form hosts this plugin.
            var accessorys = new AccessoryData()
            {
                FormId = this.View.BusinessInfo.GetForm().Id,
                BillId = "Test001",
                Data = fileList
            };

            this.View.Model.SetValue("FAccessoryField", accessorys.ToJsonString());
            // The refresh is limited to FAccessoryField and runs before EndIniti.
            this.View.UpdateView("FAccessoryField");
            this.Model.EndIniti();
        }
    }
}
