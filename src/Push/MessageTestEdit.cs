/*
 * Every button click builds a PushMessage from the form and passes it as a one-element array to
 * PushNotificationServiceHelper.Send, then shows a notice. The app id comes from the selected
 * FApp. Target user names come from comma-separated FRegIds, and UserNames stays unset when that
 * field is blank.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.Push;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Push
{
    public class MessageTestEdit : AbstractDynamicFormPlugIn
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            SendToCloudPush();
        }

        private void SendToCloudPush()
        {
            PushMessage pm = GetPushMessage();
            PushNotificationServiceHelper.Send(Context, new PushMessage[]
                       {
                           pm
                       });
            View.ShowMessage("Push message!", MessageBoxType.Notice);
        }

        private PushMessage GetPushMessage()
        {
            PushMessage pm = new PushMessage();
            // With no app selected, the cast yields null and the indexer throws; the app's Id must
            // fit an int.
            pm.AppId = Convert.ToInt32(((DynamicObject)Model.GetValue("FApp"))["Id"]);
            pm.Title = Model.GetValue("FTitle").ToString();//在通知栏推送的标题
            pm.Description = Model.GetValue("FDescription").ToString();//消息正文
            pm.Payload = Model.GetValue("FPayload").ToString();//消息体
            pm.Title = Model.GetValue("FTitle").ToString();
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(Model.GetValue("FRegIds")))
            {
                var regIds = Model.GetValue("FRegIds").ToString();
                // Entries are not trimmed: "a,b" gives ["a","b"], but "a, b" gives "a" and " b"
                // with a leading space.
                pm.UserNames = regIds.Split(',').ToArray();
            }
            return pm;
        }
    }
}
