/*
 * Builds a fixed catalogue of fifteen check items, keyed 10001 to 10015, and hands out copies of
 * them. Each call to GetCheckItem or GetCheckItems builds the whole catalogue afresh through
 * RegisterItems, looks up the requested keys and returns Clone results rather than the catalogue
 * entries. Clone copies every property and then runs SetName, which reloads the localized name,
 * description and handler label from the resource manager, and for some keys the handler parameter
 * too. Each item returned carries a Result flag that starts as true and is left for callers to
 * set.
 */
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    /// <summary>
    /// Holds one check: its display texts, the type that performs it (a type name, a comma, then an
    /// assembly name), and how a failure is handled. HandlerType and HandlerParameter go together:
    /// in the catalogue, type 0 and 1 entries carry a short identifier, type 2 entries carry a form
    /// identifier, and type 3 entries carry readable instruction text.
    /// </summary>
    internal class CheckItemInfo
    {
        public CheckItemInfo()
        {
            // Result starts as true, so a new item reads as passed until something sets it false;
            // catalogue entries never change it, so every copy handed out also starts at true.
            this.Result = true;
        }

        /// <summary>
        /// 检查项标识
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// 检查项显示名称
        /// </summary>
        public LocaleValue Name { get; set; }

        /// <summary>
        /// 检查项显示描述
        /// </summary>
        public LocaleValue Description { get; set; }

        /// <summary>
        /// 服务执行类名称
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// 操作显示名称
        /// </summary>
        public string Handler { get; set; }

        /// <summary>
        /// 操作处理类型-0:自动修复；1:修改注册文件；2:修改单据数据；3：人工
        /// </summary>
        public int HandlerType { get; set; }
        /// <summary>
        /// 操作处理类型-1:注册文件中的key；2:单据标识；3：人工操作的描述
        /// </summary>
        public string HandlerParameter { get; set; }

        /// <summary>
        /// 检查结果
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Copies all eight properties into a new instance and then calls SetName, so the texts on
        /// the copy are whatever SetName loads for its Key, not necessarily the ones copied from
        /// the catalogue entry.
        /// </summary>
        public CheckItemInfo Clone()
        {
            CheckItemInfo result = new CheckItemInfo();
            result.Key = this.Key;
            result.Name = this.Name;
            result.Description = this.Description;
            result.ClassName = this.ClassName;
            result.Handler = this.Handler;
            result.HandlerType = this.HandlerType;
            result.HandlerParameter = this.HandlerParameter;
            result.Result = this.Result;
            // Must run after the copies above, because SetName overwrites Name, Description and
            // Handler for keys 10001 to 10014; calling it first would let the copied values win.
            // Example: for key 10001 the copy keeps HandlerType 0 and HandlerParameter
            // "BOS_MDCStart" from the catalogue, since SetName does not touch those for that key,
            // while its three texts are reloaded.
            result.SetName();
            return result;
        }

        /// <summary>
        /// Reloads display texts for a known key straight from the resource manager, so its output
        /// depends only on Key and the current resource lookup. It never changes Key, ClassName,
        /// HandlerType or Result. For keys 10002, 10003, 10006, 10007 and 10008 it also replaces
        /// HandlerParameter; these are exactly the type 3 entries of the catalogue, whose parameter
        /// is display text rather than an identifier.
        /// </summary>
        private void SetName()
        {
            // Keys with no case here, such as 10015, fall through to default and keep the values
            // Clone copied.
            switch (this.Key)
            {
                case 10001:
                    this.Name = new LocaleValue(ResManager.LoadKDString("数据中心启用移动", "0021179000003031",SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查管理中心的移动应用管理中当前数据中心启用移动。", "0021179000003032", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB);
                    break;
                case 10002:
                    this.Name = new LocaleValue(ResManager.LoadKDString("企业号配置", "0021179000003035", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查集成参数中企业号字段不为空，无空格。", "0021179030046077", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    this.HandlerParameter = ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 输入“企业号”", "0021179000003037", SubSystemType.MOB);
                    break;
                case 10003:
                    this.Name = new LocaleValue(ResManager.LoadKDString("私钥上传", "0021179030046079", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查“企业号.key”的私钥文件已上传到指定文件目录，且key文件没有更名。", "0021179030046080", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    this.HandlerParameter = ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 私钥上传", "0021179030046081", SubSystemType.MOB);
                    break;
                case 10004:
                    this.Name = new LocaleValue(ResManager.LoadKDString("公共号连接地址", "0021179030046082", SubSystemType.MOB));
                    // The fixed address is appended after the localized prefix and is not itself
                    // localized; keys 10006 and 10007 follow the same pattern.
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查公共号连接地址为", "0021179030038521", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc/pubsend”。");
                    this.Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB);
                    break;
                case 10005:
                    this.Name = new LocaleValue(ResManager.LoadKDString("公共号正文头格式", "0021179030046083", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查公共号正文头内容为“application/json”。", "0021179000003044", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB);
                    break;
                case 10006:
                    this.Name = new LocaleValue(ResManager.LoadKDString("访问公共号连接地址", "0021179030046084", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc”。");
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    // HandlerParameter is built from the same resource ID and address as
                    // Description for this key, so the manual instruction shown matches the
                    // description sentence.
                    this.HandlerParameter = ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc”。";
                    break;
                case 10007:
                    this.Name = new LocaleValue(ResManager.LoadKDString("访问mcloud连接地址", "0021179000003047", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“http://mcloud.kingdee.com”。");
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    this.HandlerParameter = ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“http://mcloud.kingdee.com”。";
                    break;
                case 10008:
                    // The brand name from BrandResourceHelper fills the {0} placeholder of the
                    // loaded format string; string.Format ignores surplus arguments, so a
                    // translation without the placeholder just omits the brand name.
                    this.Name = new LocaleValue(string.Format(ResManager.LoadKDString("{0} 服务器公网地址", "0021179000006644", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName()));
                    // The two scheme prefixes are passed as format arguments rather than embedded
                    // in the resource text, so translations only need to keep the {0} and {1}
                    // positions.
                    this.Description = new LocaleValue(string.Format(ResManager.LoadKDString("检查服务器地址栏不为空，格式以{0}或{1}开头。", "0021179030038524", SubSystemType.MOB), "“http://”", "“https://”"));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    this.HandlerParameter = string.Format(ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 输入“{0}服务器公网地址”。", "0021179000006645", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName());
                    break;
                case 10009:
                    this.Name = new LocaleValue(ResManager.LoadKDString("启用消息推送", "0021179030046085", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查消息推送已勾选。", "0021179030046086", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB);
                    break;
                case 10010:
                    this.Name = new LocaleValue(string.Format(ResManager.LoadKDString("用户与{0}用户映射", "0021179030046087", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName()));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查用户映射列表有当前手机号与OpenId的映射配置，且仅关联1个OpenId。", "0021179030046088", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    break;
                case 10011:
                    this.Name = new LocaleValue(string.Format(ResManager.LoadKDString("{0}用户配置移动电话字段", "0021179000006668", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName()));
                    this.Description = new LocaleValue(string.Format(ResManager.LoadKDString("检查“查询用户”列表，以“移动电话字段=当前输入手机号”为条件检索所有用户，确定{0}用户移动电话字段已配置，且搜索结果仅有1个{0}用户。", "0021179000006669", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName()));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    break;
                case 10012:
                    this.Name = new LocaleValue(ResManager.LoadKDString("业务审批公共号映射配置", "0021179000003058", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查公共号列表界面，系统预置“SYS_WORKFLOW”上公共号编码、公共号密钥已配置。", "0021179000003059", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    break;
                case 10013:
                    this.Name = new LocaleValue(ResManager.LoadKDString("创建移动平台单据模版", "0021179000003060", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查移动平台单据启用设置，已创建当前单据的移动模版。", "0021179000003061", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB);
                    break;
                case 10014:
                    this.Name = new LocaleValue(ResManager.LoadKDString("单据启用移动审批", "0021179000003026", SubSystemType.MOB));
                    this.Description = new LocaleValue(ResManager.LoadKDString("检查“移动平台单据启用设置”界面，当前单据的移动模版已勾选“启用移动审批”。", "0021179000003027", SubSystemType.MOB));
                    this.Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB);
                    break;
                // Unknown keys leave every property as it was, and no exception is raised.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the whole catalogue on every call, creating fifteen new items and doing a
        /// resource lookup for each localized text, so each GetCheckItem or GetCheckItems call pays
        /// that cost once. The indexer assignment means a key written twice would keep the later
        /// entry; each key here is written once and matches the Key set in its own initializer,
        /// which the lookups rely on.
        /// </summary>
        private static Dictionary<int, CheckItemInfo> RegisterItems()
        {
            Dictionary<int, CheckItemInfo> registeredItems = new Dictionary<int, CheckItemInfo>();
            // Type 0 entry whose HandlerParameter is a plain identifier; every entry uses the same
            // ClassName string shape.
            registeredItems[10001] = new CheckItemInfo
            {
                Key = 10001,
                Name = new LocaleValue(ResManager.LoadKDString("数据中心启用移动", "0021179000003031", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查管理中心的移动应用管理中当前数据中心启用移动。", "0021179000003032", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.MobileDataCenter,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 0,
                HandlerParameter = "BOS_MDCStart"
            };

            // Type 3 entry: HandlerParameter is a localized instruction rather than an identifier,
            // and SetName reloads it with the same resource ID when the item is cloned.
            registeredItems[10002] = new CheckItemInfo
            {
                Key = 10002,
                Name = new LocaleValue(ResManager.LoadKDString("企业号配置", "0021179000003035", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查集成参数中企业号字段不为空，无空格。", "0021179030046077", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.CheckMID,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 3,
                HandlerParameter = ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 输入“企业号”", "0021179000003037", SubSystemType.MOB)
            };

            registeredItems[10003] = new CheckItemInfo
            {
                Key = 10003,
                Name = new LocaleValue(ResManager.LoadKDString("私钥上传", "0021179030046079", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查“企业号.key”的私钥文件已上传到指定文件目录，且key文件没有更名。", "0021179030046080", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.CheckMIDKey,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 3,
                HandlerParameter = ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 私钥上传", "0021179030046081", SubSystemType.MOB)
            };

            // Type 1 entries (10004, 10005 and 10009) carry a field-style key as HandlerParameter,
            // in line with the property comment that type 1 names a key in the registration file.
            registeredItems[10004] = new CheckItemInfo
            {
                Key = 10004,
                Name = new LocaleValue(ResManager.LoadKDString("公共号连接地址", "0021179030046082", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查公共号连接地址为", "0021179030038521", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc/pubsend”。"),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaServerURL,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 1,
                HandlerParameter = "FConnectServerURL"
            };

            registeredItems[10005] = new CheckItemInfo
            {
                Key = 10005,
                Name = new LocaleValue(ResManager.LoadKDString("公共号正文头格式", "0021179030046083", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查公共号正文头内容为“application/json”。", "0021179000003044", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaContentType,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 1,
                HandlerParameter = "FConnectContentType"
            };

            // Editing this Description has no effect on items returned by GetCheckItem or
            // GetCheckItems, because Clone runs SetName, which replaces it for key 10006; the same
            // holds for Name, Description and Handler of every key from 10001 to 10014.
            registeredItems[10006] = new CheckItemInfo
            {
                Key = 10006,
                Name = new LocaleValue(ResManager.LoadKDString("访问公共号连接地址", "0021179030046084", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038522", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc”。"),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaServerURLPost,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 3,
                HandlerParameter = ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“https://kingdee.yunzhijia.com/pubacc”。"
            };

            registeredItems[10007] = new CheckItemInfo
            {
                Key = 10007,
                Name = new LocaleValue(ResManager.LoadKDString("访问mcloud连接地址", "0021179000003047", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“http://mcloud.kingdee.com”。"),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.MCloudServerURLPost,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 3,
                HandlerParameter = ResManager.LoadKDString("检查是否可以访问连接地址", "0021179030038523", SubSystemType.MOB) + "“http://mcloud.kingdee.com”。"
            };

            // Name, Description and HandlerParameter are formatted with the brand name once here
            // when the catalogue is built, and again by SetName when the item is cloned.
            registeredItems[10008] = new CheckItemInfo
            {
                Key = 10008,
                Name = new LocaleValue(string.Format(ResManager.LoadKDString("{0} 服务器公网地址", "0021179000006644", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName())),
                Description = new LocaleValue(string.Format(ResManager.LoadKDString("检查服务器地址栏不为空，格式以{0}或{1}开头。", "0021179030038524", SubSystemType.MOB),"“http://”","“https://”")),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.K3CloudServerURL,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 3,
                HandlerParameter = string.Format(ResManager.LoadKDString("打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 输入“{0}服务器公网地址”。", "0021179000006645", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName())
            };

            // HandlerParameter is a plain, non-localized string here, unlike the parameters of
            // type 3 entries.
            registeredItems[10009] = new CheckItemInfo
            {
                Key = 10009,
                Name = new LocaleValue(ResManager.LoadKDString("启用消息推送", "0021179030046085", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查消息推送已勾选。", "0021179030046086", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaPushEnabled,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 1,
                HandlerParameter = "FEnabled"
            };

            // Type 2 entries (10010 to 10013) keep their form identifier after cloning, because
            // SetName sets no HandlerParameter for these keys.
            registeredItems[10010] = new CheckItemInfo
            {
                Key = 10010,
                Name = new LocaleValue(string.Format(ResManager.LoadKDString("用户与{0}用户映射", "0021179030046087", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName())),
                Description = new LocaleValue(ResManager.LoadKDString("检查用户映射列表有当前手机号与OpenId的映射配置，且仅关联1个OpenId。", "0021179030046088", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaUserMap,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 2,
                HandlerParameter = "SEC_XTUser"
            };

            registeredItems[10011] = new CheckItemInfo
            {
                Key = 10011,
                Name = new LocaleValue(string.Format(ResManager.LoadKDString("{0}用户配置移动电话字段", "0021179000006668", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName())),
                Description = new LocaleValue(string.Format(ResManager.LoadKDString("检查“查询用户”列表，以“移动电话字段=当前输入手机号”为条件检索所有用户，确定{0}用户移动电话字段已配置，且搜索结果仅有1个{0}用户。", "0021179000006669", SubSystemType.MOB), BrandResourceHelper.GetDefaultBrandName())),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.K3CloudUserMobile,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 2,
                HandlerParameter = "SEC_User"
            };

            registeredItems[10012] = new CheckItemInfo
            {
                Key = 10012,
                Name = new LocaleValue(ResManager.LoadKDString("业务审批公共号映射配置", "0021179000003058", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查公共号列表界面，系统预置“SYS_WORKFLOW”上公共号编码、公共号密钥已配置。", "0021179000003059", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.WorkflowPubAccount,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 2,
                HandlerParameter = "BOS_PublicAccount"
            };

            registeredItems[10013] = new CheckItemInfo
            {
                Key = 10013,
                Name = new LocaleValue(ResManager.LoadKDString("创建移动平台单据模版", "0021179000003060", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查移动平台单据启用设置，已创建当前单据的移动模版。", "0021179000003061", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.WorkflowMoblieForm,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("手动修复", "0021179000003033", SubSystemType.MOB),
                HandlerType = 2,
                HandlerParameter = "BAS_MobileFormConfig"
            };

            // Shares its HandlerParameter with 10013 but is handled as type 0; equal parameters
            // are allowed because lookups go by Key only.
            registeredItems[10014] = new CheckItemInfo
            {
                Key = 10014,
                Name = new LocaleValue(ResManager.LoadKDString("单据启用移动审批", "0021179000003026", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString("检查“移动平台单据启用设置”界面，当前单据的移动模版已勾选“启用移动审批”。", "0021179000003027", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.WorkflowMoblieFormEnabled,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 0,
                HandlerParameter = "BAS_MobileFormConfig"
            };

            // The only entry with no case in SetName, so a clone of 10015 keeps exactly the texts
            // built here.
            registeredItems[10015] = new CheckItemInfo
            {
                Key = 10015,
                Name = new LocaleValue(ResManager.LoadKDString("轻应用消息重新发送", "0021179030048153", SubSystemType.MOB)),
                Description = new LocaleValue(ResManager.LoadKDString(" 检查“执行计划列表”，名称为“轻应用消息重新发送”的执行计划，对应任务状态需为准备或执行中；", "0021179030048018", SubSystemType.MOB)),
                ClassName = "Kingdee.BOS.Mobile.App.Core.Tools.CheckItems.YunZhiJiaMsgReSendScheduleCheck,Kingdee.BOS.Mobile.App.Core",
                Handler = ResManager.LoadKDString("自动修复", "0021179000003028", SubSystemType.MOB),
                HandlerType = 0,
                HandlerParameter = "startYZJMessageResendScheduleFlg"
            };

            // The dictionary is not cached anywhere; the caller holds the only reference.
            return registeredItems;
        }

        /// <summary>
        /// Returns a new copy of the entry for key, or null when the key is not in the catalogue,
        /// for example 10016 or 0, so callers must check for null before reading properties.
        /// </summary>
        public static CheckItemInfo GetCheckItem(int key)
        {
            Dictionary<int, CheckItemInfo> registeredItems = RegisterItems();
            CheckItemInfo item;
            if (registeredItems.TryGetValue(key, out item))
            {
                // Clone reloads texts through SetName, so for keys 10001 to 10014 the returned
                // texts come from SetName rather than from the catalogue entry.
                return item.Clone();
            }
            return null;
        }

        /// <summary>
        /// Returns copies in the order the keys are given. Keys not in the catalogue are skipped
        /// without error, and a key given twice yields two separate copies. Example:
        /// GetCheckItems(10014, 99, 10001, 10014) returns three items keyed 10014, 10001 and 10014.
        /// Passing no keys gives an empty list, while an explicit null array makes the foreach
        /// throw.
        /// </summary>
        public static List<CheckItemInfo> GetCheckItems(params int[] keys)
        {
            // The catalogue is built once for the whole call and reused for every key, not rebuilt
            // per key.
            Dictionary<int, CheckItemInfo> registeredItems = RegisterItems();
            List<CheckItemInfo> items = new List<CheckItemInfo>();

            foreach (int key in keys)
            {
                CheckItemInfo item;

                if (registeredItems.TryGetValue(key, out item))
                {
                    items.Add(item.Clone());
                }
            }

            // The list is never null, and its length ranges from zero up to the number of keys
            // passed.
            return items;
        }
    }
}
