/*
 * A bill plug-in for push messages: every button click saves the bill through a parameterless
 * delegate. Separate helpers build a MiPush message from the form fields. The selected app in FAPP
 * supplies the app secret for the sender and the package name for the message. The send uses the
 * API type stored in FAPIType, and the result's error description is shown as a notice.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using MiPush_SDK_Server;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Push
{
    public class MessageEdit : AbstractBillPlugIn
    {
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            BillSave();
        }

        /// <summary>
        /// Delegate type matching DoBillSave, used by BillSave to make the call.
        /// </summary>
        public delegate void AsyncBillSave();

        /// <summary>
        /// The save runs on the request's own thread, so it is done when the click returns and
        /// its exception reaches the caller.
        /// </summary>
        private void BillSave()
        {
            MessageEdit.AsyncBillSave asyncBillSave = new MessageEdit.AsyncBillSave(DoBillSave);
            asyncBillSave.Invoke();
        }

        private void DoBillSave()
        {
            // Saves the current bill with no extra operation option.
            base.View.Model.Save(null);
        }

        private void SendToMiPush()
        {
            MiMessage message = GetMiMessage();
            string appSecret = GetAppSecret();
            Sender sender = new Sender(appSecret);
            // ToString is called directly, so an empty FRegIds value throws before anything is
            // sent.
            string regIds = this.Model.GetValue("FRegIds").ToString();
            int pushApiType = Convert.ToInt32(this.Model.GetValue("FAPIType"));
            Result result = null;
            // Only PushAPIType.SendToAlias selects a send call; any other FAPIType value sends
            // nothing.
            switch (pushApiType)
            {
                case (int)PushAPIType.SendToAlias:
                    result = sender.SendToAlias(message, regIds, 1);
                    break;
            }
            View.ShowMessage(result.ErrorCode.Description, MessageBoxType.Notice);
        }

        private MiMessage GetMiMessage()
        {
            // Title, description and payload come from the form fields, and the package name comes
            // from the selected app.
            return new MiMessage()
            {
                Notify_Type = -1,//整数,自主定义。-1表示采用默认的通知方式进行提示。
                Title = Model.GetValue("FTitle").ToString(),//在通知栏推送的标题
                Description = Model.GetValue("FDescription").ToString(),//消息正文
                Payload = Model.GetValue("FPayload").ToString(),//消息体
                Restricted_Package_Name = GetPackageName()
            };
        }

        private string GetAppSecret()
        {
            // GetAppSecret and GetPackageName each read FAPP anew and raise a KDBusinessException
            // when no app is selected.
            DynamicObject app = (DynamicObject)Model.GetValue("FAPP");
            if (app == null)
            {
                throw new KDBusinessException("mobile", "FAPP is null");
            }
            return app["FAppSecret"].ToString();
        }

        private string GetPackageName()
        {
            DynamicObject app = (DynamicObject)Model.GetValue("FAPP");
            if (app == null)
            {
                throw new KDBusinessException("mobile", "FAPP is null");
            }
            return app["FPackageName"].ToString();
        }
    }
}
