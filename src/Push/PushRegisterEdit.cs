/*
 * Before a Save operation, registers the enterprise for push notification if FPushNotification is
 * checked, then refreshes FSecret. TryRegisterPush returns false on both paths, so Cancel is set
 * to false and the save goes on.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Push
{
    public class PushRegisterEdit : AbstractDynamicFormPlugIn
    {
        public override void BeforeDoOperation(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.BeforeDoOperationEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Operation.FormOperation.Operation, "Save"))
            {
                //保存之前先注册推送
                e.Cancel = TryRegisterPush();
            }
        }

        private bool TryRegisterPush()
        {
            // The value is unboxed to bool, so a null field value would throw here.
            if (!(bool)Model.GetValue("FPushNotification"))
            {
                return false;
            }
            PushNotificationServiceHelper.RegisterEnterPrice(Context, Model.DataObject);
            View.UpdateView("FSecret");
            return false;
        }
    }
}
