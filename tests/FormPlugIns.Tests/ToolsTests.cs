/*
 * Exercises the mobile configuration tools: the check tool and its check pages with their per-row
 * repairs, the DingTalk and integration link builders, WeChat account records, message logs and
 * test sends, print pickers and the licence tip. Every test starts from the same fixture, whose
 * store supplies canned check results, configuration rows and DingTalk answers. Each plug-in's
 * actions show up as log lines, and tests assert on their order, on model values, and on rows the
 * plug-ins save back into the store.
 */
using System.Linq;
using Example;
using HostStandIn;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// The ConfigCheck rows mark the checks keyed 10004 and 10014 as failed, and the one with a
        /// Path names the list a double-click opens; BAS_MobileFormConfig row 7 starts with mobile
        /// off, which a repair turns on; the DingDing rows are answers matched by method and
        /// arguments.
        /// </summary>
        private const string Data = @"{
          'context': { 'dbId': 'a1', 'locale': 'zh-CN' },
          'store': {
            'ConfigCheck': [ { 'Key': 10004, 'Result': false }, { 'Key': 10014, 'Result': false, 'Path': 'BAS_MobileFormConfig' } ],
            'BAS_MobileFormConfig': [ { 'Id': 7, 'FBillType': 'SAL_SaleOrder', 'IsUseMobile': false } ],
            'BOS_XunTongConfig': [ { 'Id': 1, 'FCloudServiceHost': 'http://localhost/cloud' } ],
            'BOS_ObjectType': [ { 'Id': 'SAL_SaleOrder', 'ModelTypeSubId': 1050 }, { 'Id': 'SAL_Report', 'ModelTypeSubId': 1400 } ],
            'MOB_DDCorpInfo': [ { 'FID': 10010, 'FCorpId': 'corp1', 'FEntity': [
              { 'FCloudAppId': { 'Id': 5, 'FMainForm_Id': 'SAL_SaleOrder', 'FFormType': '2' }, 'FAgentId': '901' },
              { 'FCloudAppId': { 'Id': 6, 'FMainForm_Id': 'SAL_Report', 'FFormType': '1' }, 'FAgentId': '902' } ] } ],
            'MOB_WWCorpInfo': [ { 'FID': 3, 'FOfficialAccType': 'WeChatWork' }, { 'FID': 4, 'FOfficialAccType': 'ServiceAccount' } ],
            'DingDing': [
              { 'Method': 'AsyncSend', 'CloudAppId': 5, 'Errmsg': 'ok' },
              { 'Method': 'GetSendProgress', 'AgentId': '901', 'TaskId': 77, 'Answer': 'progress 100' },
              { 'Method': 'GetSendResult', 'AgentId': '901', 'TaskId': 77, 'Answer': 'read 2' } ]
          },
          'forms': {
            'MOB_DDCorpInfo': { 'caption': '钉钉集成配置', 'entities': [ { 'key': 'FEntity' } ], 'fields': [
              { 'key': 'FFormId', 'type': 'BaseData', 'lookup': 'BOS_ObjectType' }, { 'key': 'FCloudAppId', 'type': 'BaseData', 'entity': 'FEntity' }, { 'key': 'FAgentId', 'entity': 'FEntity' } ] }
          },
          'plugins': {
            'MOB_CheckYunZhiJiaConfig': 'Kingdee.BOS.Mobile.FormPlugIns.Tools.BaseConfigCheckEdit',
            'MOB_CheckWorkflowConfig': 'Kingdee.BOS.Mobile.FormPlugIns.Tools.BaseConfigCheckEdit'
          }
        }";

        private const string Workflow = "open MOB_CheckWorkflowConfig Kingdee.BOS.Mobile.FormPlugIns.Tools.BaseConfigCheckEdit";
        private const string YunZhiJia = "open MOB_CheckYunZhiJiaConfig Kingdee.BOS.Mobile.FormPlugIns.Tools.BaseConfigCheckEdit";
        private const string DDCorp = "open MOB_DDCorpInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.DDCorpInfoEdit";
        /// <summary>
        /// The runtime type name of a List of string KeyValuePairs, so the print pickers' open
        /// parameter is read back as that typed list.
        /// </summary>
        private const string Pairs = "System.Collections.Generic.List`1[System.Collections.Generic.KeyValuePair`2[System.String,System.String]]";

        /// <summary>
        /// Apostrophes become double quotes, so fixture values cannot hold one.
        /// </summary>
        private static Runner Runner() => Play.With(Data.Replace('\'', '"'));

        /// <summary>
        /// Clicking a row's FHandler cell runs that row's repair.
        /// </summary>
        private static string Handler(int row) => "event EntryButtonCellClick {`FieldKey`: `FHandler`, `Row`: " + row + "}";

        [Fact]
        public void CheckToolShowsTheChosenObjectsPageAndChecksIt()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_ConfigCheckTool Kingdee.BOS.Mobile.FormPlugIns.Tools.ConfigCheckToolEdit");
            Assert.Contains("FCheckObject.items [{`Value`:`MOB_CheckYunZhiJiaConfig`,`Caption`:`集成配置`},{`Value`:`MOB_CheckWorkflowConfig`,`Caption`:`业务审批轻应用配置`}]".Replace('`', '"'), log);
            // The tool fills its picker with the two check pages and embeds the first one straight
            // away.
            Assert.Equal("MOB_CheckYunZhiJiaConfig", runner.Host.Embedded.Last().OpenParameter.FormId);
            log = runner.Steps("set FCheckObject MOB_CheckWorkflowConfig");
            // Changing the choice closes the old embedded page, sends its pending actions, then
            // shows the new page inside the container, in that order.
            Assert.Equal(new[] { "close MOB_CheckYunZhiJiaConfig", "sendactions MOB_CheckYunZhiJiaConfig", "showform MOB_CheckWorkflowConfig (DynamicFormShowParameter) InContainer" }, log.Skip(1).Take(3));
            Assert.Equal(14, runner.Host.Embedded.Last().Model.GetEntryRowCount("FCheckItems"));
            log = runner.Steps("event AfterBarItemClick {`BarItemKey`: `tbCheck`}");
            // The check runs the check class by its assembly-qualified name; rows 3 and 13 fail
            // and their FName cells are coloured red, given as "row colour" pairs, and the page's
            // actions are sent last.
            Assert.Equal("configcheck Kingdee.BOS.Mobile.App.Core.Tools.CheckObjects.CheckWorkflowConfig,Kingdee.BOS.Mobile.App.Core", log[0]);
            Assert.Contains("value FResultMessage[13] = \"不通过\"", log);
            Assert.Contains("FCheckItems.FName.forecolor [\"3 #FF0000\",\"13 #FF0000\"]", log);
            Assert.Equal("sendactions MOB_CheckWorkflowConfig", log.Last());
        }

        [Fact]
        public void CheckPageListsItemsAndMarksTheFailedOnes()
        {
            var runner = Runner();
            runner.Steps(YunZhiJia);
            // The YunZhiJia page lists 12 items, the workflow page 14.
            Assert.Equal(12, runner.Host.Top.Model.GetEntryRowCount("FCheckItems"));
            runner.Steps("close", Workflow);
            var model = runner.Host.Top.Model;
            Assert.Equal(14, model.GetEntryRowCount("FCheckItems"));
            Assert.Equal("通过", model.GetValue("FResultMessage", 13));
            // After choosing the object type and running row 13's handler, that row reads failed
            // and offers automatic repair, while row 12 offers no repair.
            runner.Steps("set FObjectType_Id SAL_SaleOrder", Handler(13));
            Assert.Equal("不通过", model.GetValue("FResultMessage", 13));
            Assert.Equal("自动修复", model.GetValue("FHandler", 13));
            Assert.Equal("", model.GetValue("FHandler", 12));
        }

        [Fact]
        public void RepairOfOtherKindSwitchesMobileOnAndChecksAgain()
        {
            var runner = Runner();
            var log = runner.Steps(Workflow, "set FObjectType_Id SAL_SaleOrder", Handler(13));
            // The repair switches IsUseMobile on for row 7, saves that form configuration, then
            // runs the check again.
            Assert.Equal(true, runner.Host.Store.Find("BAS_MobileFormConfig", 7)["IsUseMobile"]);
            Assert.Contains("saved BAS_MobileFormConfig 7", log);
            Assert.Contains(log, l => l.StartsWith("configcheck "));
        }

        [Fact]
        public void RepairOfASettingSavesTheMessagingConfiguration()
        {
            var runner = Runner();
            var log = runner.Steps(YunZhiJia, Handler(3));
            // Row 3's repair stores a connect URL ending in /pubacc/pubsend on the XunTong
            // configuration, saves it as a parameter, then checks again.
            Assert.EndsWith("/pubacc/pubsend", (string)runner.Host.Store.Rows("BOS_XunTongConfig").Single()["FConnectServerURL"]);
            Assert.Contains("saved parameter BOS_XunTongConfig", log);
            Assert.Contains(log, l => l.StartsWith("configcheck "));
        }

        [Fact]
        public void RepairsThatOpenAListOrShowTheStepsDoNotCheckAgain()
        {
            var runner = Runner();
            // Row 9 opens the user list modally and row 1 only shows the manual steps as a
            // message; neither runs the check again.
            var log = runner.Steps(YunZhiJia, Handler(9), Handler(1));
            Assert.Equal("showform SEC_XTUser (ListShowParameter) Modal", log[log.Count - 2]);
            Assert.Equal("message: 打开“公共设置-参数设置”界面 -> 点击“基础管理-移动平台”菜单 -> 输入“企业号”", log.Last());
            Assert.DoesNotContain(log, l => l.StartsWith("configcheck "));
        }

        [Fact]
        public void RepairOfTheMobileDataCentreAsksFirst()
        {
            var runner = Runner();
            // Row 0 asks first; only after Yes is the current database id a1 stored as the mobile
            // data centre and the check run again.
            var log = runner.Steps(YunZhiJia, Handler(0));
            Assert.Equal("message: 是否设置当前数据中心为移动数据中心？", log.Last());
            log = runner.Steps("return `Yes`");
            Assert.Equal("a1", runner.Host.Store.Rows("MOB_MobileDataCenter").Single()["Id"]);
            Assert.Contains(log, l => l.StartsWith("configcheck "));
        }

        [Fact]
        public void DoubleClickOpensTheFormOfAFailedItemAndAnUnknownItemHasNoRepair()
        {
            var runner = Runner();
            runner.Steps(Workflow, "set FObjectType_Id SAL_SaleOrder", Handler(13));
            // Double-clicking a failed row opens the list named by its Path; a passing row does
            // nothing.
            Assert.Equal(new[] { "showform BAS_MobileFormConfig (ListShowParameter) Modal" }, runner.Steps("event EntityRowDoubleClick {`Key`: `FCheckItems`, `Row`: 13}"));
            Assert.Empty(runner.Steps("event EntityRowDoubleClick {`Key`: `FCheckItems`, `Row`: 0}"));
            // With key 99 on row 0 the handler click logs nothing beyond the value write, so an
            // unknown item has no repair.
            Assert.Equal(new[] { "value FKey[0] = 99" }, runner.Steps("set FKey 99 0", Handler(0)));
        }

        [Fact]
        public void DingTalkSettingsOpenTheRecordAndBuildTheLink()
        {
            var runner = Runner();
            runner.Steps(DDCorp);
            Assert.Equal("corp1", runner.Host.Top.Model.GetValue("FCorpId"));
            // The row click builds the link from the cloud host, the row's main form, a form type,
            // the database id, the corp id and the row's agent id.
            runner.Steps("event EntityRowClick {`Key`: `FEntity`, `Row`: 0}");
            Assert.Equal("http://localhost/cloud/xmobile/cloud.html?entryRole=dd&formId=SAL_SaleOrder&formType=mobilelist&acctid=a1&corpid=corp1&agentid=901", runner.Host.Top.Model.GetValue("FRemark"));
            var log = runner.Steps("event EntityRowClick {`Key`: `FEntity`, `Row`: 1}");
            // For row 1 FFormType is disabled and the link carries formType=mobile instead of
            // mobilelist.
            Assert.Contains("FFormType.enabled false", log);
            Assert.Equal("http://localhost/cloud/xmobile/cloud.html?entryRole=dd&formId=SAL_Report&formType=mobile&acctid=a1&corpid=corp1&agentid=902", runner.Host.Top.Model.GetValue("FRemark"));
        }

        [Fact]
        public void DingTalkLinkPromptsForWhatIsMissingInOrder()
        {
            var runner = Runner();
            // Prompts come in a fixed order: an empty corp id is reported first, then a missing
            // cloud host once the XunTong rows are cleared.
            runner.Steps(DDCorp, "event EntityRowClick {`Key`: `FEntity`, `Row`: 0}", "set FCorpId \"\"");
            Assert.Equal("请输入企业ID。", runner.Host.Top.Model.GetValue("FRemark"));
            runner.Host.Store.Rows("BOS_XunTongConfig").Clear();
            runner.Steps("set FCorpId corp2");
            Assert.Equal("系统公网地址为空，请在“移动平台”参数设置里设置“系统公网地址”。", runner.Host.Top.Model.GetValue("FRemark"));
            // MOB_DDCorpInfo2 has no stored record, so setting a form type leaves no business
            // object chosen and that prompt appears.
            runner.Steps("close", "open MOB_DDCorpInfo2 Kingdee.BOS.Mobile.FormPlugIns.Tools.DDCorpInfoEdit", "set FFormType 2");
            Assert.Equal("请选择业务对象。", runner.Host.Top.Model.GetValue("FRemark"));
        }

        [Fact]
        public void IntegrationSettingsLinkTheConsoleWhenNoFormIsChosen()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_IntegrationInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.IntegrationInfoEdit", "set FFormType 2");
            Assert.Contains("FNoDealMsgTip.left 360", log);
            // With no form chosen the link points at MOB_CoreConsole with entryRole oo, and appid,
            // sign and timestamp appear as the literal upper-case words.
            Assert.Equal("value FRemark = \"http://localhost/cloud/xmobile/cloud.html?entryRole=oo&formId=MOB_CoreConsole&formType=mobilelist&acctid=a1&appid=APPID&sign=SIGN&timestamp=TIMESTAMP\"", log.Last());
        }

        [Fact]
        public void WeChatWorkRecordOpensForEditAndSeveralAreRefused()
        {
            var runner = Runner();
            runner.Steps("open MOB_WWCorpInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.WWCorpInfoEdit");
            // With one WeChatWork record (FID 3) the page opens that record, so the first data
            // field is 3.
            Assert.Equal(3, runner.Host.Top.Model.DataObject[0]);
            runner.Steps("close");
            runner.Host.Store.Rows("MOB_WWCorpInfo").Add(new Kingdee.BOS.Orm.DataEntity.DynamicObject { ["FID"] = 5, ["FOfficialAccType"] = "WeChatWork" });
            var log = runner.Steps("open MOB_WWCorpInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.WWCorpInfoEdit");
            // Two WeChatWork records are refused with a message, and answering OK closes the page.
            Assert.Contains("message: 存在多个企业微信，请进入微信公众列表页面，删除并仅保留一个！", log);
            Assert.Equal(new[] { "close MOB_WWCorpInfo" }, runner.Steps("return `OK`"));
            runner.Host.Store.Rows("MOB_WWCorpInfo").Clear();
            runner.Steps("open MOB_WWCorpInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.WWCorpInfoEdit");
            // With no record at all the page opens as a new one.
            Assert.Equal(Kingdee.BOS.Core.Metadata.OperationStatus.ADDNEW, runner.Host.Top.OpenParameter.Status);
        }

        [Fact]
        public void OfficialAccountTypeIsOfferedWhenNewAndLockedWhenStored()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_WXList Kingdee.BOS.Mobile.FormPlugIns.Tools.WXListEdit");
            Assert.Contains("FOfficialAccType.items [{`Value`:`ServiceAccount`,`Caption`:`服务号`},{`Value`:`SubscriptionAccount`,`Caption`:`订阅号`}]".Replace('`', '"'), log);
            // A new WX list record is offered the two account types and defaults to
            // ServiceAccount.
            Assert.Equal("ServiceAccount", runner.Host.Top.Model.GetValue("FOfficialAccType"));
            log = runner.Steps("close", "open MOB_WWCorpInfo Kingdee.BOS.Mobile.FormPlugIns.Tools.WXListEdit PKey=4");
            // Opening stored record 4 disables the account type and updates its view, as the last
            // two log lines.
            Assert.Equal(new[] { "FOfficialAccType.enabled false", "updateview FOfficialAccType" }, log.Skip(log.Count - 2));
        }

        [Fact]
        public void MessageLogsShowTheProgressAndResultOfASend()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_DDMessageLogs Kingdee.BOS.Mobile.FormPlugIns.Tools.DDMessageLogsEdit", "set FAgentId 901", "set FTaskId 77", "event ButtonClick {`Key`: `FGetSendProgress`}");
            // Progress and result queries send the agent and task ids and write the canned answer
            // into FQueryResult.
            Assert.Equal(new[] { "dingding GetSendProgress 901 77", "value FQueryResult = \"progress 100\"" }, log.Skip(log.Count - 2));
            runner.Steps("event ButtonClick {`Key`: `FGetSendResult`}");
            Assert.Equal("read 2", runner.Host.Top.Model.GetValue("FQueryResult"));
        }

        [Fact]
        public void MessageTestSendsTheMessageAndShowsTheAnswer()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_MessageTest Kingdee.BOS.Mobile.FormPlugIns.Tools.MessageTestEdit", "set FCloudAppId {`Id`:5}",
                "set FUsers [{`FUsers_Id`:`u1`},{`FUsers_Id`:`u2`}]", "set FTitle 提醒", "set FText 请处理", "event ButtonClick {`Key`: `FDingDingSend`}");
            // The send collects app id 5, both user ids, title and text, sends empty message and
            // picture URLs, and writes the errmsg ok as the result.
            Assert.Equal("dingding AsyncSend {`CloudAppId`:5,`Users`:[`u1`,`u2`],`Title`:`提醒`,`Text`:`请处理`,`MessageUrl`:``,`PicUrl`:``}".Replace('`', '"'), log[log.Count - 2]);
            Assert.Equal("value FQueryResult = \"ok\"", log.Last());
        }

        [Fact]
        public void PrintPickersListWhatIsPassedAndAnswerTheChoice()
        {
            var runner = Runner();
            var list = "={\"type\":\"" + Pairs + "\",\"value\":[{\"Key\":\"T1\",\"Value\":\"A4\"},{\"Key\":\"T2\",\"Value\":\"小票\"}]}";
            // The list is passed as a typed JSON parameter after '=', so the open goes through
            // Step rather than Steps.
            var log = runner.Step("open MOB_PrintTemplate Kingdee.BOS.Mobile.FormPlugIns.Tools.MobPrintTemplate TemplateList" + list);
            Assert.Contains("value FTemplateText[1] = \"小票\"", log);
            // Double-click row numbers run one above the indexes written at open: row 2 answers
            // T2, written at index 1, and on the type picker row 1 answers T1, written at index 0.
            Assert.Equal(new[] { "return \"T2\"", "close MOB_PrintTemplate" }, runner.Steps("event EntityRowDoubleClick {`Key`: `FTemplates`, `Row`: 2}"));
            log = runner.Step("open MOB_PrintType Kingdee.BOS.Mobile.FormPlugIns.Tools.MobPrintType TypeList" + list);
            Assert.Contains("value FTypeId[0] = \"T1\"", log);
            Assert.Equal(new[] { "return \"T1\"", "close MOB_PrintType" }, runner.Steps("event EntityRowDoubleClick {`Key`: `FTypes`, `Row`: 1}"));
            runner.Step("open MOB_PrintType Kingdee.BOS.Mobile.FormPlugIns.Tools.MobPrintType TypeList" + list);
            Assert.Equal(new[] { "close MOB_PrintType" }, runner.Steps("event ButtonClick {`Key`: `FClose`}"));
            // Opening the template picker with no list throws ArgumentNullException.
            Assert.Throws<System.ArgumentNullException>(() => runner.Steps("open MOB_PrintTemplate Kingdee.BOS.Mobile.FormPlugIns.Tools.MobPrintTemplate"));
        }

        [Fact]
        public void LicenceTipShowsTheHostsStrategyAndItsLink()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_MobileLicenseTips Kingdee.BOS.Mobile.FormPlugIns.License.MobileLicenseTipsEdit LicenseStrategy={`type`:`MobileLicenseStrategy`,`value`:{`Tips`:`许可将到期`,`Url`:`http://localhost/licence`}}");
            Assert.Equal("value FTips = \"许可将到期\"", log.Last());
            // The detail label opens the strategy's URL in a new window titled 系统提示, and the
            // confirm label closes the tip.
            Assert.Equal(new[] { "action openUrlWindow [{`url`:`http://localhost/licence`,`title`:`系统提示`,`isReplace`:false}]".Replace('`', '"') }, runner.Steps("event LabelClick {`Key`: `FLblDetail`}"));
            Assert.Equal(new[] { "close MOB_MobileLicenseTips" }, runner.Steps("event LabelClick {`Key`: `FLblConfirm`}"));
            log = runner.Steps("open MOB_MobileLicenseTips Kingdee.BOS.Mobile.FormPlugIns.License.MobileLicenseTipsEdit", "event LabelClick {`Key`: `FLblDetail`}");
            Assert.DoesNotContain(log, l => l.StartsWith("value FTips"));
            // Without a strategy no tips are written and the detail label falls back to a fixed
            // help URL.
            Assert.Contains("\"url\":\"https://support.example/license/help\"", log.Last());
        }
    }
}
