/*
 * Edits a CRM activity on a mobile form. A remind flag follows the FChkRemind check box, and while
 * it is set two buttons step the FAheadTime day count up or down. Saving checks required fields,
 * copies the form values into a CRMActivityInfo and sends it to
 * CRMMobileServiceHelper.SaveCRMActivity. Binding also seeds FAheadTime with 1 and sends the
 * client a share pop-up and a first-page guide action. SetRemindEnable must refresh IsRemind
 * before the buttons or CheckMustInput read it, and PrimaryKeyValue starts at 0 until a successful
 * save stores the returned key.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper.CollaborativeCloud;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 活动编辑插件
    /// </summary>
    [Description("活动编辑插件")]
    public class MobActivityEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// 是否启用提前提醒
        /// </summary>
        private bool IsRemind { get; set; }

        /// <summary>
        /// 活动Id
        /// </summary>
        private long PrimaryKeyValue { get; set; }


        /// <summary>
        /// Runs after the form is bound: it syncs the remind flag, resets the lead time to one day,
        /// then sends the two client actions built below.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // Reads the bound check box first, so the Next and Previous buttons see its real value
            // rather than the default false.
            SetRemindEnable();
            // Each bind starts at one day. The model gets the number and the control is given the
            // matching day label, the same pairing the button handlers keep.
            View.Model.SetValue("FAheadTime", 1);
            View.GetControl("FAheadTime").SetValue(ResManager.LoadKDString("1天", "0021179030027483", SubSystemType.MOB));

            //向前台请求小友通组件的“会话列表”界面
            var actionResult = new JSONObject();
            actionResult.Put("popTitle", "分享");
            actionResult.Put("popTitleCallBackId", "callBack");
            // Both custom menu items go out with empty callBackId values, next to the plain string
            // array of built-in menu entries.
            var items = new JSONArray();

            var item1 = new JSONObject();
            item1.Put("text", "自定义菜单1");
            item1.Put("callBackId", "");
            items.Add(item1);

            var item2 = new JSONObject();
            item2.Put("text", "自定义菜单2");
            item2.Put("callBackId", "");
            items.Add(item2);

            actionResult.Put("items", items);

            string[] menuList = { "forward", "refresh", "share", "openWithBrowser" };

            actionResult.Put("menuList", menuList);

            var shareData = new JSONObject();
            shareData.Put("isShowExt", "false");
            shareData.Put("title", "活动编辑");
            shareData.Put("url", "");
            // Only the description and the app name pass through AdaptCollaborativeCloud with the
            // view context; the title and url are sent as written.
            shareData.Put("description", CollaborativeCloudServiceHelper.AdaptCollaborativeCloud(View.Context, "欢迎访问云之家，我的待办列表"));
            shareData.Put("appName", CollaborativeCloudServiceHelper.AdaptCollaborativeCloud(View.Context, "云之家"));
            actionResult.Put("shareData", shareData);
            // AddAction hands the whole JSON payload to the client under the action name
            // CreatePopWithXT; the guide action below is sent the same way.
            View.AddAction("CreatePopWithXT", actionResult);


            //向前台请求小友通组件的“首页引导页”功能
            var actionResult1 = new JSONObject();
            actionResult1.Put("appname", "text121");
            actionResult1.Put("imgurl", "splash_ywt.png");
            actionResult1.Put("title", CollaborativeCloudServiceHelper.AdaptCollaborativeCloud(View.Context, "欢迎使用云之家！"));
            // The verbatim literal carries the source file's own line breaks, and only CRLF pairs
            // become <br/>. The indentation spaces of the second line stay in the text.
            actionResult1.Put("content", CollaborativeCloudServiceHelper.AdaptCollaborativeCloud(View.Context,
@"云之家，基于组织通讯录的即时消息、签到、请假、文件、公告及应用接入服务，提高工作效率。
            云之家是中国企业移动互联网领域的领先品牌。它通过移动办公与团队协作APP应用，帮助企业打破部门与地域限制，提升工作效率，激活组织活力。".Replace("\r\n", "<br/>")));
            View.AddAction("showFirstPage", actionResult1);
        }

        public override void DataChanged(DataChangedEventArgs e)
        {
            base.DataChanged(e);
            // Only a change to the remind check box refreshes IsRemind; changes to other fields
            // leave the flag as it was.
            if (StringUtils.EqualsIgnoreCase(e.Field.Key, "FChkRemind"))
            {
                SetRemindEnable();
            }
        }
        public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
        {
            base.BeforeUpdateValue(e);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FAheadTime"))
            {
                double r = 0;
                // A null value passes. Any other value whose text does not parse as a double, such
                // as "abc", cancels the update, so FAheadTime keeps its previous number.
                if (e.Value != null && !double.TryParse(e.Value.ToString(), out r))
                {
                    e.Cancel = true;
                }
            }
        }

        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            // Keys are compared upper-cased, so a button key in any letter case reaches the same
            // branch.
            switch (e.Key.ToUpper())
            {
                case "FBTNSAVE":
                    SaveActivity();
                    break;
                case "FBTNNEXT":

                    // Both stepping buttons refuse to act while IsRemind is false: they show a
                    // message and leave FAheadTime untouched.
                    if (!IsRemind)
                    {
                        View.ShowMessage(ResManager.LoadKDString("未启用提醒，该按钮不可用；如需使用，请先勾选提醒！", "0021179030027476", SubSystemType.MOB));
                        return;
                    }
                    // The stored value is converted to int before one is added, so 3 becomes 4. A
                    // fractional value is first rounded by Convert.ToInt32 to the nearest even
                    // number (2.5 gives 2, then 3).
                    int nextDays = Convert.ToInt32(View.Model.GetValue("FAheadTime")) + 1;
                    View.Model.SetValue("FAheadTime", nextDays);
                    View.GetControl("FAheadTime").SetValue(string.Format(ResManager.LoadKDString("{0}天", "0021179030027477", SubSystemType.MOB), nextDays));
                    break;
                case "FBTNPRE":
                    if (!IsRemind)
                    {
                        View.ShowMessage(ResManager.LoadKDString("未启用提醒，该按钮不可用；如需使用，请先勾选提醒！", "0021179030027476", SubSystemType.MOB));
                        return;
                    }
                    int days = Convert.ToInt32(View.Model.GetValue("FAheadTime"));
                    // The count steps down only from 1 or more, so it stops at 0: from 1 it
                    // becomes 0, and at 0 a press changes nothing.
                    if (days >= 1)
                    {
                        days--;
                        View.Model.SetValue("FAheadTime", days);
                        View.GetControl("FAheadTime").SetValue(string.Format(ResManager.LoadKDString("{0}天", "0021179030027477", SubSystemType.MOB), days));
                    }
                    break;
                default:
                    break;
            }
        }

        private void SetRemindEnable()
        {
            // Convert.ToBoolean turns the check-box value into the flag; a null model value gives
            // false.
            if (Convert.ToBoolean(View.Model.GetValue("FChkRemind")))
            {
                IsRemind = true;
            }
            else
            {
                IsRemind = false;
            }
        }
        private void SaveActivity()
        {
            // Stops at the first missing required value, whose message CheckMustInput has already
            // shown.
            if (!CheckMustInput())
            {
                return;
            }
            var activityInfo = new Kingdee.BOS.BusinessEntity.Mobile.CRMActivityInfo();

            // Id is 0 until a save succeeds and is the returned key afterwards, so a later press
            // sends the same activity again with that key.
            activityInfo.Id = PrimaryKeyValue;
            // Calls ToString directly, so this relies on FActivityTitle holding a value when the
            // required-field check passes.
            activityInfo.Name = View.Model.GetValue("FActivityTitle").ToString();
            activityInfo.ActivityType = View.Model.GetValue("FActivityType");
            activityInfo.ActivityImportantLevel = View.Model.GetValue("FActivityImportantLevel");
            activityInfo.ActivityCustomer = View.Model.GetValue("FActivityCustomer");
            activityInfo.ActivityStatus = Convert.ToInt32(View.Model.GetValue("FActivityStatus"));
            DateTime startDate = Convert.ToDateTime(View.Model.GetValue("FStartDate"));
            DateTime startTime = Convert.ToDateTime(View.Model.GetValue("FStartTime"));
            DateTime endDate = Convert.ToDateTime(View.Model.GetValue("FEndDate"));
            DateTime endTime = Convert.ToDateTime(View.Model.GetValue("FEndTime"));
            // The date part comes from the date field and the clock part from the time field. For
            // example, a start time of 09:30:00 on any day combined with a start date of the 5th
            // gives 09:30:00 on the 5th. Milliseconds are dropped, and an empty field converts to
            // DateTime.MinValue.
            activityInfo.ActivityStartTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, startTime.Hour, startTime.Minute, startTime.Second);
            activityInfo.ActivityEndTime = new DateTime(endDate.Year, endDate.Month, endDate.Day, endTime.Hour, endTime.Minute, endTime.Second);
            activityInfo.IsAlertFlat = Convert.ToBoolean(View.Model.GetValue("FChkRemind"));
            // Lead days are sent only when reminding is on; otherwise PreDays is 0 whatever
            // FAheadTime holds.
            if (activityInfo.IsAlertFlat)
            {
                activityInfo.PreDays = Convert.ToDouble(View.Model.GetValue("FAheadTime"));
            }
            else
            {
                activityInfo.PreDays = 0;
            }
            activityInfo.PreType = 3;

            var result = CRMMobileServiceHelper.SaveCRMActivity(View.Context, activityInfo);
            if (result.IsSuccess)
            {
                // On success, the first returned entity's primary-key property is looked up by
                // name from its type, and its value becomes PrimaryKeyValue for later saves.
                if (result.SuccessDataEnity != null && result.SuccessDataEnity.Count() > 0)
                {
                    var dulDy = result.SuccessDataEnity.FirstOrDefault();
                    var primatyKey = dulDy.DynamicObjectType.PrimaryKey.Name;
                    PrimaryKeyValue = Convert.ToInt64(dulDy[primatyKey]);
                }

                View.ShowMessage(ResManager.LoadKDString("保存成功!", "0021179030027432", SubSystemType.MOB));
            }
            else
            {
                // Each failed entry in OperateResult adds one line ending in a semicolon, and all
                // of them are shown in a single error message; successful entries are skipped.
                var detailMessage = new System.Text.StringBuilder();
                var errorCollection = result.OperateResult;
                foreach (var item in errorCollection)
                {
                    if (!item.SuccessStatus)
                    {
                        detailMessage.AppendLine(item.Message + ";");
                    }
                }
                View.ShowErrMessage(string.Format(ResManager.LoadKDString("保存失败：{0}", "0021179030027433", SubSystemType.MOB), detailMessage.ToString()));
            }
        }
        private bool CheckMustInput()
        {
            // Every field marked must-input is checked in list order, and checking stops at the
            // first empty one, so at most one message appears.
            var fields = View.BusinessInfo.GetFieldList();
            foreach (var field in fields)
            {
                if (field.IsMustInput() && !CheckFieldInput(field))
                {
                    return false;
                }
            }
            // FAheadTime is required only while IsRemind is set, whether or not its metadata marks
            // it must-input.
            if (IsRemind)
            {
                Field field = View.BusinessInfo.GetField("FAheadTime");
                if (!CheckFieldInput(field))
                {
                    return false;
                }
            }
            return true;
        }
        private bool CheckFieldInput(Field field)
        {
            // A null field counts as filled, so the check passes without reading the model.
            if (field == null)
            {
                return true;
            }
            object fieldValue = View.Model.GetValue(field);
            // IsNullOrEmptyOrWhiteSpace decides what counts as empty. An empty value shows an
            // advise-type box naming the field by its display Name and fails the check.
            if (fieldValue.IsNullOrEmptyOrWhiteSpace())
            {
                View.ShowErrMessage(string.Format(ResManager.LoadKDString("字段 {0} 必录！", "0021179030027434", SubSystemType.MOB), field.Name), ResManager.LoadKDString("必录检查:", "0021179030027435", SubSystemType.MOB), MessageBoxType.Advise);
                return false;
            }
            return true;
        }
    }
}
