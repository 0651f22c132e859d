/*
 * Reads the phone's text messages for a number typed into the form and shows how many came back.
 * The query button sends a one-element JSON array with a phoneNumber entry, and the forward button
 * opens the phone's message page. AfterGetMessage receives a JSON array of messages and writes its
 * count into FText_show.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [System.ComponentModel.Description("获取手机本地短信测试插件")]
    public class TestMobileMessage : AbstractMobilePlugin
    {
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton_Query")) 
            {
                JSONArray jsonArray = new JSONArray();
                JSONObject jsonObject = new JSONObject();
                var phoneNumber = Model.GetValue("FText_NUmber");

                // When FText_NUmber has no value, the phoneNumber key is still sent, with
                // string.Empty as its value.
                if (phoneNumber != null) 
                {
                    jsonObject.Put("phoneNumber", (string)phoneNumber);
                }
                else 
                {
                    jsonObject.Put("phoneNumber", string.Empty);
                }

                jsonArray.Add(jsonObject);
                View.GetMobileMessageData(jsonArray);
            }

            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton_forward"))
            {
                View.OpenMobileMessagepage();
            }
        }

        public override void AfterGetMessage(JSONArray messages)
        {
            // Count() is the LINQ extension from System.Linq, and the result is stored as text, so
            // three messages show "3".
            Model.SetValue("FText_show", messages.Count().ToString());
            View.UpdateView();
        }
    }
}
