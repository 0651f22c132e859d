/*
 * Covers the light-app console, the cloud light-app bill and the developer consoles, all run
 * through Play's runner on JSON data from two constants. Apps supplies the app and pad-function
 * tables that the consoles list and open. Bill supplies the account id, the public host and the
 * corp tables from which the cloud light-app bill builds its entry URLs. Tests read results from
 * the step log, the top form's model, the store, and files written under the runner's web root.
 * Each test builds its own runner.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class LightAppTests
    {
        /// <summary>
        /// APP1 is a list form (FFormType 2) with an icon, APP2 is a plain form, SYS is a system
        /// app, DRAFT has FDocumentStatus A, and NOFORM has no main form. Among the pad functions,
        /// P1 opens as a list, P2 as a form, and P3 has no FormId.
        /// </summary>
        private const string Apps = @"{
          'config': { 'KingdeeMobileBosUrl': 'http://localhost/bos/' },
          'store': {
            'MOB_CloudLightApp': [
              { 'Id': 11, 'Number': 'APP1', 'Name': { '2052': '列表应用' }, 'FMainForm_Id': 'MOB_L', 'FFormType': '2', 'FAppIcon': { 'base64': 'AQID' }, 'FIsSys': false, 'FDocumentStatus': 'C', 'FForbidStatus': 'A' },
              { 'Id': 12, 'Number': 'APP2', 'Name': { '2052': '单据应用' }, 'FMainForm_Id': 'MOB_F', 'FFormType': '1', 'FAppIcon': null, 'FIsSys': false, 'FDocumentStatus': 'C', 'FForbidStatus': 'A' },
              { 'Id': 13, 'Number': 'SYS', 'Name': { '2052': '系统' }, 'FMainForm_Id': 'MOB_S', 'FFormType': '1', 'FAppIcon': null, 'FIsSys': true, 'FDocumentStatus': 'C', 'FForbidStatus': 'A' },
              { 'Id': 14, 'Number': 'DRAFT', 'Name': { '2052': '未审核' }, 'FMainForm_Id': 'MOB_D', 'FFormType': '1', 'FAppIcon': null, 'FIsSys': false, 'FDocumentStatus': 'A', 'FForbidStatus': 'A' },
              { 'Id': 15, 'Number': 'NOFORM', 'Name': { '2052': '无表单' }, 'FMainForm_Id': null, 'FFormType': '1', 'FAppIcon': null, 'FIsSys': false, 'FDocumentStatus': 'C', 'FForbidStatus': 'A' } ],
            'MOB_UserCommonFunction': [
              { 'FunctionId': 'P1', 'FunctionName': 'Pad列表', 'AppIcon': '', 'FormId': 'MOB_PL', 'ShowType': '2', 'IsAdd': true, 'IsPad': true },
              { 'FunctionId': 'P2', 'FunctionName': 'Pad单据', 'AppIcon': 'p2.png', 'FormId': 'MOB_PF', 'ShowType': '1', 'IsAdd': false, 'IsPad': true },
              { 'FunctionId': 'P3', 'FunctionName': '无表单', 'AppIcon': '', 'ShowType': '1', 'IsAdd': false, 'IsPad': true } ]
          }
        }";

        /// <summary>
        /// The host has spaces around it, so the tests can see it trimmed in every URL. dbId
        /// becomes the acctid parameter.
        /// </summary>
        private const string Bill = @"{
          'context': { 'dbId': 'a1' },
          'store': {
            'BOS_XunTongConfig': [ { 'FCloudServiceHost': ' http://h ' } ],
            'MOB_DDCorpInfo': [ { 'FID': 10010, 'FCorpId': 'ding1' } ],
            'MOB_WWCorpInfo': [ { 'FID': 1, 'FAccID': 'ww1', 'FOFFICIALACCTYPE': 'Work' } ]
          }
        }";

        /// <summary>
        /// Single quotes are swapped for double quotes so the runner gets valid JSON.
        /// </summary>
        private static Example.Runner Runner(string json) => Play.With(json.Replace('\'', '"'));

        [Fact]
        public void AppConsoleShowsAuditedAppsAndOpensThemByTheirFormType()
        {
            var runner = Runner(Apps);
            var log = runner.Steps("open MOB_AppConsole Kingdee.BOS.Mobile.FormPlugIns.LightApps.AppConsoleEdit");
            // SYS and DRAFT are left out of the items while NOFORM stays. APP1's icon URL is named
            // from its Id 11, and the other apps get an empty icon.
            Assert.Contains("FMyApps.items [{`FKey`:`APP1`,`FCaption`:`列表应用`,`FIcon`:`../../FileUpLoadServices/UploadFiles/appicon_11.png`},{`FKey`:`APP2`,`FCaption`:`单据应用`,`FIcon`:``},{`FKey`:`NOFORM`,`FCaption`:`无表单`,`FIcon`:``}]".Replace('`', '"'), log);
            // The base64 icon is decoded and written under the web root, here as the three bytes
            // 1, 2, 3.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(runner.WebRoot, "FileUpLoadServices/UploadFiles/appicon_11.png")));
            // Item ids match without regard to case: app1 finds APP1, and its form type 2 opens
            // with a list parameter.
            Assert.Equal(new[] { "showform MOB_L (MobileListShowParameter)" }, runner.Steps("event MetroViewItemClick {`Key`: `FMyApps`, `ItemId`: `app1`}"));
            Assert.Equal(new[] { "showform MOB_F (MobileShowParameter)" }, runner.Steps("event MetroViewItemClick {`Key`: `FMyApps`, `ItemId`: `APP2`}"));
            // NOFORM is listed, but clicking it opens nothing.
            Assert.Empty(runner.Steps("event MetroViewItemClick {`Key`: `FMyApps`, `ItemId`: `NOFORM`}"));
        }

        [Fact]
        public void CloudLightAppBuildsTheLinksFromFormTypeHostAndCorps()
        {
            var runner = Runner(Bill);
            runner.Steps("open MOB_CloudLightApp Kingdee.BOS.Mobile.FormPlugIns.LightApps.CloudLightAppEdit");
            // Until a main form is chosen, the dev URL holds a prompt message instead of a link.
            Assert.Equal("请选择首页表单。", runner.Host.Top.Model.GetValue("FDevUrl"));
            // Form type and agent ids are set first, and the main form set that follows rebuilds
            // all four URLs from them.
            runner.Steps("set FFormType 2", "set FDDApp {`FAgentId`: `88`}", "set FWXApp {`FAgentId`: `77`}");
            var log = runner.Steps("set FMainForm {`Id`: `MOB_O`, `ModelTypeSubId`: 1401}");
            Assert.Contains("FFormType.enabled true", log);
            var model = runner.Host.Top.Model;
            // The trimmed host, the xmobile path, formType mobilelist from form type 2, and acctid
            // a1 from the context dbId make up the link.
            Assert.Equal("http://h/xmobile/index.html#/form?formId=MOB_O&formType=mobilelist&acctid=a1&isreturn=1", model.GetValue("FDevUrl"));
            // The dd link adds corpid from MOB_DDCorpInfo and agent id 88. The ww link adds appid
            // from the Work corp row and agent id 77.
            Assert.Equal("http://h/xmobile/cloud.html?entryRole=dd&formId=MOB_O&formType=mobilelist&acctid=a1&corpid=ding1&agentid=88", model.GetValue("FDDUrl"));
            Assert.Equal("http://h/xmobile/cloud.html?entryRole=ww&formId=MOB_O&formType=mobilelist&acctid=a1&appid=ww1&agentid=77", model.GetValue("FWXUrl"));
            // No app id was set for this link, so FYZJUrl holds an error text instead of a URL.
            Assert.StartsWith("云之家轻应用ID为空", (string)model.GetValue("FYZJUrl"));
            log = runner.Steps("set FMainForm {`Id`: `MOB_B`, `ModelTypeSubId`: 1400}");
            // A main form with ModelTypeSubId 1400 locks the form type and resets it to 1, which
            // turns formType into mobile.
            Assert.Contains("FFormType.enabled false", log);
            Assert.Equal(1, model.GetValue("FFormType"));
            Assert.Equal("http://h/xmobile/index.html#/form?formId=MOB_B&formType=mobile&acctid=a1&isreturn=1", model.GetValue("FDevUrl"));
            Assert.Equal(new[] { "showform MOB_DDCorpInfo (DynamicFormShowParameter) Modal" }, runner.Steps("event ButtonClick {`Key`: `FDDSetting`}"));
            Assert.Equal(new[] { "showform MOB_WWCorpInfo (DynamicFormShowParameter) Modal" }, runner.Steps("event ButtonClick {`Key`: `FWWSetting`}"));
        }

        [Fact]
        public void CloudLightAppReportsAMissingHostOrTwoWorkCorps()
        {
            // The host becomes a lone space. The FID replacement splits the ww table into three
            // rows, and both FID 2 and FID 3 are Work.
            var runner = Runner(Bill.Replace(" http://h ", " ").Replace("'FID': 1,", "'FID': 1 }, { 'FID': 2, 'FAccID': 'ww2', 'FOFFICIALACCTYPE': 'Work' }, { 'FID': 3,"));
            runner.Steps("open MOB_CloudLightApp Kingdee.BOS.Mobile.FormPlugIns.LightApps.CloudLightAppEdit", "set FMainForm {`Id`: `MOB_O`}");
            // With a blank host, every URL field starts with the same missing-host message.
            Assert.All(new[] { "FYZJUrl", "FDDUrl", "FWXUrl", "FDevUrl" }, k => Assert.StartsWith("系统公网地址为空", (string)runner.Host.Top.Model.GetValue(k)));
            // The host is written straight into the store, and setting FFormType afterwards
            // rebuilds the URLs from the changed store.
            runner.Host.Store.Rows("BOS_XunTongConfig")[0]["FCloudServiceHost"] = "http://h/";
            runner.Steps("set FFormType 1");
            Assert.StartsWith("配置了多个企业微信", (string)runner.Host.Top.Model.GetValue("FWXUrl"));
            // This test set no FDDApp agent, so the dd link reports an empty app id.
            Assert.StartsWith("钉钉应用ID为空", (string)runner.Host.Top.Model.GetValue("FDDUrl"));
        }

        [Fact]
        public void DevConsoleOpensAppsHelpMonitorAboutAndTheChosenForm()
        {
            var runner = Runner(Apps);
            var log = runner.Steps("open MOB_DevConsole Kingdee.BOS.Mobile.FormPlugIns.LightApps.DevConsoleEdit");
            Assert.Contains(log, l => l.StartsWith("FCustApps.items [{\"FKey\":\"APP1\""));
            Assert.Equal(new[] { "showform MOB_L (MobileListShowParameter)" }, runner.Steps("event MetroViewItemClick {`Key`: `FCustApps`, `ItemId`: `APP1`}"));
            // The help URL is the configured base URL without its trailing slash.
            Assert.Equal(new[] { "action openUrlWindow [{\"url\":\"http://localhost/bos\",\"title\":\"title\",\"urltitle\":\"urltitle\"}]" }, runner.Steps("event MetroViewItemClick {`Key`: `FBOSApps`, `ItemId`: `FHelp`}"));
            Assert.Equal(new[] { "showform Mob_APMMonitor (MobileShowParameter) Floating" }, runner.Steps("event MetroViewItemClick {`Key`: `FBOSApps`, `ItemId`: `FAPM`}"));
            // The about page opens from the floating bar item, not from a metro item.
            Assert.Equal(new[] { "showform MOB_About (MobileShowParameter) Floating" }, runner.Steps("event BarItemClick {`BarItemKey`: `__FloatBar`}"));
            // With no form chosen, the detail button only shows a message.
            Assert.Equal(new[] { "message: 请选择移动业务对象" }, runner.Steps("event AfterButtonClick {`Key`: `FOpenDetail`}"));
            log = runner.Steps("set FMOBForm {`Id`: `MOB_X`, `ModelTypeSubId`: 1401}");
            // A form with ModelTypeSubId 1401 enables both the list and detail buttons.
            Assert.Contains("FOpenList.disabled false", log);
            Assert.Contains("FOpenDetail.disabled false", log);
            Assert.Equal(new[] { "showform MOB_X (MobileShowParameter)" }, runner.Steps("event AfterButtonClick {`Key`: `FOpenDetail`}"));
            Assert.Equal(new[] { "showform MOB_X (MobileListShowParameter)" }, runner.Steps("event AfterButtonClick {`Key`: `FOpenList`}"));
            // Clearing the form disables the detail button again.
            Assert.Contains("FOpenDetail.disabled true", runner.Steps("set FMOBForm null"));
            log = runner.Steps("set FMOBForm {`Id`: `MOB_B`, `ModelTypeSubId`: 1400}");
            // With 1400 only the detail view is allowed, so the list button is disabled.
            Assert.Contains("FOpenList.disabled true", log);
            Assert.Contains("FOpenDetail.disabled false", log);
        }

        [Fact]
        public void PadDevConsoleShowsPadFunctionsAndOpensThemByShowTypeButNoneWithoutAForm()
        {
            var runner = Runner(Apps);
            // Here the plug-in is named without a namespace.
            var log = runner.Steps("open MOB_PadDevConsole PadDevConsoleEdit");
            // Empty AppIcon values become null FIcon entries, and P3 is listed even though it has
            // no FormId.
            Assert.Contains("FMetroView.items [{`FKey`:`P1`,`FCaption`:`Pad列表`,`FIcon`:null},{`FKey`:`P2`,`FCaption`:`Pad单据`,`FIcon`:`p2.png`},{`FKey`:`P3`,`FCaption`:`无表单`,`FIcon`:null}]".Replace('`', '"'), log);
            // The lower-case item id still finds P1, whose ShowType 2 opens with a list parameter.
            Assert.Equal(new[] { "showform MOB_PL (MobileListShowParameter)" }, runner.Steps("event MetroViewItemClick {`Key`: `FMetroView`, `ItemId`: `p1`}"));
            Assert.Equal(new[] { "showform MOB_PF (MobileShowParameter)" }, runner.Steps("event MetroViewItemClick {`Key`: `FMetroView`, `ItemId`: `P2`}"));
            // P3 has no FormId, so clicking it opens nothing.
            Assert.Empty(runner.Steps("event MetroViewItemClick {`Key`: `FMetroView`, `ItemId`: `P3`}"));
        }
    }
}
