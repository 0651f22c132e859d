/*
 * Sends a test DingDing message built from the form's fields. On the FDingDingSend button it
 * gathers the cloud app id, the selected user ids, title, text, message URL and picture URL into a
 * MobileMessage. It passes this to DingDingServiceHelper.AsyncSend and shows the response's Errmsg
 * in FQueryResult.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.DataEnties;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    public class MessageTestEdit : AbstractDynamicFormPlugIn
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            //发送钉钉消息
            if (StringUtils.EqualsIgnoreCase(e.Key, "FDingDingSend"))
            {
                // Stays 0 when no cloud app is chosen; otherwise index 0 of the app object is
                // converted to an int.
                int _cloudAppId = 0;
                if (this.Model.GetValue("FCloudAppId") != null)
                {
                    DynamicObject cloudDyn = this.Model.GetValue("FCloudAppId") as DynamicObject;
                    _cloudAppId = Convert.ToInt32(cloudDyn[0]);
                }
                List<string> _userIds = new List<string>();
                DynamicObjectCollection userDycs = this.Model.GetValue("FUsers") as DynamicObjectCollection;
                foreach (DynamicObject dyn in userDycs)
                {
                    // Each selected user contributes its FUsers_Id as a string, in the
                    // collection's order.
                    _userIds.Add(dyn["FUsers_Id"].ToString());
                }
                String _title = this.Model.GetValue("FTitle").ToString();
                String _text = this.Model.GetValue("FText").ToString();
                // The URL fields use Convert.ToString, which turns a null value into an empty
                // string.
                string _messageUrl = Convert.ToString(this.Model.GetValue("FMessageURL"));
                string _picUrl = Convert.ToString(this.Model.GetValue("FPicUrl"));

                MobileMessage messageEntity = new MobileMessage();
                messageEntity.CloudAppId = _cloudAppId;
                messageEntity.Users = _userIds;
                messageEntity.Title = _title;
                messageEntity.Text = _text;
                messageEntity.MessageUrl = _messageUrl;
                messageEntity.PicUrl = _picUrl;

                MobileResponse msgResponse = DingDingServiceHelper.AsyncSend(this.Context, messageEntity);
                this.Model.SetValue("FQueryResult", msgResponse.Errmsg);
            }
        }
    }
}
