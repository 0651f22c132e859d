/*
 * Holds a fixed registry of configuration check objects keyed by form id. The static constructor
 * fills the registry once, before any member of the type is first used, with two entries that each
 * name a checking class and a list of check items. Callers never receive the stored objects,
 * because both lookup methods hand back clones. In each clone, the form name of the two known
 * forms is loaded again from resources and the check items are cloned one by one, so changes made
 * by a caller do not reach the registry.
 */
using Kingdee.BOS.Resource;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    internal class CheckObjectInfo
    {
        public string FormId { get; set; }

        public LocaleValue FormName { get; set; }

        /// <summary>
        /// Assembly-qualified type name in "Namespace.Type,Assembly" form.
        /// </summary>
        public string CheckClassName { get; set; }

        public List<CheckItemInfo> CheckItems { get; set; }

        /// <summary>
        /// Assigned only by RegisterObject and only read afterwards.
        /// </summary>
        private static Dictionary<string, CheckObjectInfo> _dicAllCheckObjects = null;

        static CheckObjectInfo()
        {
            RegisterObject();
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public CheckObjectInfo Clone()
        {
            CheckObjectInfo checkObject = new CheckObjectInfo();
            checkObject.FormId = this.FormId;
            checkObject.FormName = this.FormName;
            checkObject.CheckClassName = this.CheckClassName;
            // With no check items, SetName is skipped, the copied FormName is kept and CheckItems
            // stays null.
            if (this.CheckItems != null)
            {
                // SetName only reads FormId, which is already set, so it can run before CheckItems
                // is filled.
                checkObject.SetName();
                checkObject.CheckItems = new List<CheckItemInfo>();
                foreach (var item in CheckItems)
                {
                    checkObject.CheckItems.Add(item.Clone());
                }
            }
            return checkObject;
        }


        /// <summary>
        /// 为集成配置表单和业务审批轻应用配置表单赋值
        /// </summary>
        private void SetName()
        {
            // Any form id other than the two registered ones leaves FormName unchanged.
            switch (FormId)
            {
                case "MOB_CheckYunZhiJiaConfig":
                    this.FormName = new LocaleValue(ResManager.LoadKDString("集成配置", "0021179030046205", Resource.SubSystemType.FORM));
                    break;
                case "MOB_CheckWorkflowConfig":
                    this.FormName = new LocaleValue(ResManager.LoadKDString("业务审批轻应用配置", "0021179000003030", Resource.SubSystemType.FORM));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 注册元数据对象
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, CheckObjectInfo> RegisterObject()
        {
            // Each key must equal its entry's FormId, since the lookups go by key while SetName
            // goes by FormId.
            _dicAllCheckObjects = new Dictionary<string, CheckObjectInfo>();

            _dicAllCheckObjects["MOB_CheckYunZhiJiaConfig"] = new CheckObjectInfo()
            {
                FormId = "MOB_CheckYunZhiJiaConfig",
                FormName = new LocaleValue(ResManager.LoadKDString("集成配置", "0021179030046205", Resource.SubSystemType.FORM)),
                CheckClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckObjects.CheckYunZhiJiaConfig,Kingdee.BOS.Mobile.App.Core",
                CheckItems = CheckItemInfo.GetCheckItems(10001,
                        10002,
                        10003,
                        10004,
                        10005,
                        10006,
                        10007,
                        10008,
                        10009,
                        10010,
                        10011,
                        10015)
            };
            // Shares check items 10001 to 10011 with the entry above, but adds 10012 to 10014
            // instead of 10015.
            _dicAllCheckObjects["MOB_CheckWorkflowConfig"] = new CheckObjectInfo()
            {
                FormId = "MOB_CheckWorkflowConfig",
                FormName = new LocaleValue(ResManager.LoadKDString("业务审批轻应用配置", "0021179000003030", Resource.SubSystemType.FORM)),
                CheckClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckObjects.CheckWorkflowConfig,Kingdee.BOS.Mobile.App.Core",
                CheckItems = CheckItemInfo.GetCheckItems(10001,
                        10002,
                        10003,
                        10004,
                        10005,
                        10006,
                        10007,
                        10008,
                        10009,
                        10010,
                        10011,
                        10012,
                        10013,
                        10014)
            };

            return _dicAllCheckObjects;
        }

        /// <summary>
        /// 获得元数据对象
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, CheckObjectInfo> GetAllCheckObjects()
        {
            // Each value is cloned, so the returned dictionary and its objects can be changed
            // without affecting the registry.
            return _dicAllCheckObjects.ToDictionary(c => c.Key, c => c.Value.Clone());
        }

        /// <summary>
        /// 获得元数据对象
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public static CheckObjectInfo GetCheckObject(string formId)
        {
            CheckObjectInfo checkObject = null;
            // An unknown formId leaves checkObject null, so the method returns null instead of
            // throwing; a null formId makes TryGetValue throw ArgumentNullException.
            _dicAllCheckObjects.TryGetValue(formId, out checkObject);
            return checkObject?.Clone();
        }
    }
}
