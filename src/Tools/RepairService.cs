/*
 * Carries out one repair action chosen by a numeric handler type and a string parameter, on behalf
 * of a dynamic form view. Repair dispatches to one of four helpers: assorted repairs keyed by
 * name, resetting one field of the saved system-parameter configuration, opening a form modally,
 * or showing a message. The assorted repairs either save a mobile form setting, ask the user
 * before setting the current data center as the mobile one, or enable a schedule. Several of them
 * then reload the view's data object through ToolsServiceHelper.ConfigCheck and redraw the view.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Mobile.Provider;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    class RepairService
    {
        /// <summary>
        /// Compared without regard to case against handlerParam in OthersRepair to select the
        /// schedule-enabling repair.
        /// </summary>
        public const string START_YZJ_MESSAGE_RESEND_SCHEDULE_FLG            = "startYZJMessageResendScheduleFlg";

        /// <summary>
        /// Returns true only when RepairConfig runs or OthersRepair saves a mobile form config; a
        /// handlerType outside 0 to 3 does nothing and returns false.
        /// </summary>
        public static bool Repair(IDynamicFormView view, int handlerType, string handlerParam)
        {
            bool result = false;
            switch (handlerType)
            {
                case 0:
                    result = OthersRepair(view, handlerParam);
                    break;
                case 1:
                    result = RepairConfig(view, handlerParam);
                    break;
                case 2:
                    result = ShowListForm(view, handlerParam);
                    break;
                case 3:
                    result = ShowMessage(view, handlerParam);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns true only from the BAS_MobileFormConfig branch when a matching record exists;
        /// the other branches, and an unrecognised handlerParam, return false.
        /// </summary>
        private static bool OthersRepair(IDynamicFormView view, string handlerParam)
        {
            if (StringUtils.EqualsIgnoreCase(handlerParam, "BAS_MobileFormConfig"))
            {
                var billType = view.Model.DataObject["FObjectType_Id"].ToString();
                OQLFilter filter = new OQLFilter();
                // Single quotes in the bill type are doubled so the value stays one quoted literal
                // inside the filter string.
                filter.Add(new OQLFilterHeadEntityItem() { FilterString = $"FBillType = '{billType.Replace("'", "''")}'" });
                var infos = BusinessDataServiceHelper.Load(view.Context, "BAS_MobileFormConfig", null, filter);
                if (infos != null && infos.Length > 0)
                {
                    // Only the first matching record is switched on and saved; any further matches
                    // are left as they are.
                    infos[0]["IsUseMobile"] = true;
                    BusinessDataServiceHelper.Save(view.Context, infos[0]);
                    return true;
                }
            }
            else if (StringUtils.EqualsIgnoreCase(handlerParam, "BOS_MDCStart"))
            {
                var message = string.Empty;
                var dataCenters = DataCenterService.GetMobileDataCenterList("");
                // IsNullOrEmpty is evaluated first, so Count is only called on a non-null list.
                if (dataCenters.IsNullOrEmpty() || dataCenters.Count() == 0)
                {
                    message = ResManager.LoadKDString("是否设置当前数据中心为移动数据中心？", "002014000004264", SubSystemType.MOBILE);
                }
                else
                {
                    // The prompt names only the first data center returned, even if several are
                    // listed.
                    var center = dataCenters.First();
                    message = string.Format(ResManager.LoadKDString("数据中心【{0}】已被启用为移动数据中心，是否要切换当前数据中心为移动数据中心？", "002014000004265", SubSystemType.MOBILE), center.Name);
                }
                // The prompt returns at once and this method returns false; the work below runs
                // later, only if the user answers Yes.
                view.ShowMessage(
                    message,
                    Kingdee.BOS.Core.DynamicForm.MessageBoxOptions.YesNo,
                    result =>
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            // Passes the view's own DBId, so the data center the user is working
                            // in becomes the mobile one.
                            YunZhiJiaServiceHelper.SetMobileDataCenter(view.Context, view.Context.DBId, string.Empty);

                            // The data object is rebuilt through ConfigCheck and then redrawn, so
                            // the view reflects the new setting.
                            var obj = ToolsServiceHelper.ConfigCheck(view.Context, view.Model.DataObject);
                            view.Model.DataObject = obj;
                            view.UpdateView();
                        }
                    });
            }
            else if (StringUtils.EqualsIgnoreCase(handlerParam, START_YZJ_MESSAGE_RESEND_SCHEDULE_FLG))
            {
                // Enables the schedule with this fixed identifier, then refreshes the view the
                // same way as the data center branch.
                ScheduleBusinessServiceHelper.UpdateScheduleStatus(view.Context, "5960ab56a84b85", Core.ScheduleStatus.Enabled);

                var obj = ToolsServiceHelper.ConfigCheck(view.Context, view.Model.DataObject);
                view.Model.DataObject = obj;
                view.UpdateView();
            }

            return false;
        }

        private static bool ShowListForm(IDynamicFormView view, string formId)
        {
            return ShowForm(view, formId);
        }

        /// <summary>
        /// 弹窗列表界面
        /// </summary>
        private static bool ShowForm(IDynamicFormView view, string formId, bool isList = true)
        {
            DynamicFormShowParameter parameter = null;
            if (isList)
            {
                parameter = new ListShowParameter();
            }
            else
            {
                parameter = new DynamicFormShowParameter();
            }
            parameter.OpenStyle.ShowType = ShowType.Modal;
            parameter.FormId = formId;
            parameter.ParentPageId = view.PageId;
            parameter.PageId = Guid.NewGuid().ToString();
            view.ShowForm(parameter);
            return false;
        }

        /// <summary>
        /// 修复配置
        /// </summary>

        private static bool RepairConfig(IDynamicFormView view, string fieldKey)
        {
            // Loads the stored configuration; when none exists yet, an empty object is built from
            // the form metadata instead.
            DynamicObject xunTongConfigObj = SystemParameterServiceHelper.Load(view.Context, 0, 0, "BOS_XunTongConfig", 0, true); //配置信息         
            BusinessInfo businessInfo = null;
            if (null == xunTongConfigObj)
            {
                businessInfo = ((FormMetadata)MetaDataServiceHelper.Load(view.Context, "BOS_XunTongConfig", true)).BusinessInfo;
                xunTongConfigObj = new DynamicObject(businessInfo.GetDynamicObjectType());
            }
            // Each known key is reset to a fixed value; any other key leaves the object unchanged,
            // and it is still saved.
            switch (fieldKey)
            {
                case "FConnectServerURL":
                    xunTongConfigObj["FConnectServerURL"] = "https://kingdee.yunzhijia.com/pubacc/pubsend";
                    break;
                case "FConnectContentType":
                    xunTongConfigObj["FConnectContentType"] = "application/json";
                    break;
                case "FEnabled":
                    xunTongConfigObj["FEnabled"] = true;
                    break;
                default:
                    break;
            }
            // The metadata is only loaded here when the stored configuration existed, so it is
            // loaded once on either path.
            if (null == businessInfo)
            {
                businessInfo = ((FormMetadata)MetaDataServiceHelper.Load(view.Context, "BOS_XunTongConfig", true)).BusinessInfo;
            }
            SystemParameterServiceHelper.Save(view.Context, businessInfo, xunTongConfigObj, 0L, 0L,true, 0L, "");
            return true;
        }


        /// <summary>
        /// 弹窗信息
        /// </summary>
        private static bool ShowMessage(IDynamicFormView view, string message)
        {
            // Always returns false, so the dispatcher reports no repair for a message.
            view.ShowMessage(message);
            return false;
        }
    }
}
