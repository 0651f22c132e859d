/*
 * Drives Bluetooth printing from the mobile client through client actions. FButtonGetDevices asks
 * the client for its device list with getDevices. The client's answer arrives in AfterGetDevices,
 * which fills FCombo with the devices. FButtonPrint then sends a fixed sample receipt, together
 * with the device id selected in the combo, via btPrint. A third button fills F_kd_Combo with test
 * items whose ids contain punctuation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("云之家蓝牙打印测试")]
    public class TestPrint : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButtonGetDevices"))
            {
                JSONObject param = new JSONObject();
                // An empty parameter object is sent; the device list comes back through
                // AfterGetDevices, not here.
                View.AddAction("getDevices", param);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FButtonPrint"))
            {
                // The receipt is hard-coded sample text in tag markup; only the device id comes
                // from the form.
                StringBuilder content = new StringBuilder();
                content.Append("<C><F>都市大厨房<BR></F></C>");
                content.Append("名称　　　　　 单价  数量 金额<BR>");
                content.Append("--------------------------------<BR>");
                content.Append("饭　　　　　　 1.0    1   1.0<BR>");
                content.Append("炒饭　　　　　 10.0   10  10.0<BR>");
                content.Append("蛋炒饭　　　　 10.0   10  100.0<BR>");
                content.Append("鸡蛋炒饭　　　 100.0  1   100.0<BR>");
                content.Append("番茄蛋炒饭　　 1000.0 1   100.0<BR>");
                content.Append("西红柿蛋炒饭　 1000.0 1   100.0<BR>");
                content.Append("西红柿鸡蛋炒饭 100.0  10  100.0<BR>");
                content.Append("备注：加辣<BR>");
                content.Append("--------------------------------<BR>");
                content.Append("<R>合计：xx.0元<BR></R>");
                content.Append("送货地点：深圳市南山区xx路xx号<BR>");
                content.Append("<B>联系电话：13800000000<BR></B>");
                content.Append("订餐时间：2016-08-08 08:08:08<BR>");
                content.Append("<QR>http://www.printdemo.example</QR>");
                JSONObject param = new JSONObject();
                // The deviceId sent is the combo value, which AfterGetDevices sets to a device's
                // deviceId.
                string deviceId = Model.GetValue("Fcombo").ToString();
                param.Put("deviceId", deviceId);
                param.Put("content", content.ToString());
                View.AddAction("btPrint", param);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "F_kd_Button"))
            {
                ComboFieldEditor combo = View.GetControl<ComboFieldEditor>("F_kd_Combo");
                List<EnumItem> items = new List<EnumItem>();
                // Builds four items with suffixes 0 to 3, using the same string as id and value
                // and a prefixed caption. It then selects the first item and redraws the field.
                for (int i = 0; i < 4; i++)
                {
                    EnumItem item = new EnumItem()
                    {
                        EnumId = "gggg:hhhh---kkkk++++mmmm===" + i,
                        Value = "gggg:hhhh---kkkk++++mmmm===" + i,
                        Caption = new LocaleValue("中文gggg:hhhh---kkkk++++mmmm===" + i),
                    };
                    items.Add(item);
                }
                combo.SetComboItems(items);
                if (items.Count > 0)
                {
                    View.Model.SetValue("F_kd_Combo", items[0].Value);
                }
                View.UpdateView("F_kd_Combo");
            }
        }

        public override void AfterGetDevices(JSONArray e)
        {
            ComboFieldEditor combo = View.GetControl<ComboFieldEditor>("FCombo");
            List<EnumItem> items = new List<EnumItem>();
            // Each entry is read as a dictionary. Entries without a name are skipped, and those
            // kept use deviceId as both id and value, so that is what FButtonPrint later sends.
            foreach (Dictionary<string, Object> item in e)
            {
                if (item.ContainsKey("name"))
                {
                    EnumItem enumItem = new EnumItem()
                    {
                        EnumId = item["deviceId"].ToString(),
                        Value = item["deviceId"].ToString(),
                        Caption = new LocaleValue(item["name"].ToString()),
                    };
                    items.Add(enumItem);
                }
            }
            combo.SetComboItems(items);
            // With no named devices, the combo is emptied, no value is set, and the field is still
            // redrawn.
            if (items.Count > 0)
            {
                View.Model.SetValue("FCombo", items[0].Value);
            }
            View.UpdateView("FCombo");
        }
    }
}
