/*
 * Runs the push, phone-message, printing, scanning, workflow and HTML-view plug-ins over an empty
 * or tiny fixture and checks the exact client actions each click or callback logs. Most tests fire
 * a button event and then a matching After event that stands in for the device's reply, such as
 * found devices, read messages or a scanned code. That way each plug-in is checked on both halves
 * of the round trip.
 */
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class PushPrintTests
    {
        /// <summary>
        /// The default fixture is empty JSON; a test passes its own store rows where a plug-in
        /// reads them.
        /// </summary>
        private static Example.Runner Runner(string json = "{}") => Play.With(json.Replace('\'', '"'));

        [Fact]
        public void MessageBillIsSavedWhenTheClickReturns()
        {
            var runner = Runner();
            runner.Steps("open MOB_PushMessage Kingdee.BOS.Mobile.FormPlugIns.Push.MessageEdit", "set FTitle 你好");
            // Saving happens on the button click, under the first generated id, 100001.
            Assert.Contains("saved MOB_PushMessage 100001", runner.Steps("event ButtonClick {`Key`: `FSave`}"));
            Assert.Equal("你好", runner.Host.Store.Rows("MOB_PushMessage").Single()["FTitle"]);
        }

        [Fact]
        public void MessageTestSendsOnePushToTheListedUsers()
        {
            var runner = Runner();
            runner.Steps("open MOB_PushTest Kingdee.BOS.Mobile.FormPlugIns.Push.MessageTestEdit", "set FApp {`Id`: 5}", "set FTitle T", "set FDescription D", "set FPayload P", "set FRegIds a,b");
            // The FRegIds text is split at commas into UserNames, and all the fields go out as a
            // single push.
            Assert.Equal(new[] { "push [{`AppId`:5,`Title`:`T`,`Description`:`D`,`Payload`:`P`,`UserNames`:[`a`,`b`]}]".Replace('`', '"'), "message: Push message!" }, runner.Steps("event ButtonClick {`Key`: `FSend`}"));
        }

        [Fact]
        public void PushRegisterRegistersOnSaveOnlyWhenPushIsOn()
        {
            // FSecret is expected to come from the Secret of the PushRegistration row.
            var runner = Runner("{ 'store': { 'PushRegistration': [ { 'Secret': 'S3' } ] } }");
            runner.Steps("open MOB_PushRegister PushRegisterEdit", "set FPushNotification false");
            const string save = "event BeforeDoOperation {`Operation`: {`FormOperation`: {`Operation`: `Save`}}}";
            // With push turned off, the save operation logs nothing.
            Assert.Empty(runner.Steps(save));
            runner.Steps("set FPushNotification true");
            var log = runner.Steps(save);
            // With push on, registration runs first, and then FSecret is refreshed in the view
            // from the stored secret.
            Assert.StartsWith("push register", log[0]);
            Assert.Equal("updateview FSecret", log[1]);
            Assert.Equal("S3", runner.Host.Top.Model.GetValue("FSecret"));
        }

        [Fact]
        public void PhoneMessagesAreQueriedCountedAndOpened()
        {
            var runner = Runner();
            runner.Steps("open MOB_Msg TestMobileMessage", "set FText_NUmber `10086`");
            // The query asks the device for messages from the number in FText_NUmber.
            Assert.Equal(new[] { "getmessages [{\"phoneNumber\":\"10086\"}]" }, runner.Steps("event AfterButtonClick {`Key`: `FButton_Query`}"));
            // The reply holds three messages, so the count 3 goes into FText_show.
            Assert.Equal(new[] { "value FText_show = \"3\"", "updateview" }, runner.Steps("event AfterGetMessage [{`body`: `a`}, {`body`: `b`}, {`body`: `c`}]"));
            Assert.Equal(new[] { "openmessagepage" }, runner.Steps("event AfterButtonClick {`Key`: `FButton_forward`}"));
        }

        [Fact]
        public void PrintTestListsNamedDevicesAndPrintsToTheChosenOne()
        {
            var runner = Runner();
            runner.Steps("open MOB_Print Kingdee.BOS.Mobile.FormPlugIns.Test.TestPrint");
            Assert.Equal(new[] { "action getDevices {}" }, runner.Steps("event AfterButtonClick {`Key`: `FButtonGetDevices`}"));
            // The device with no name is left out of the combo, and the first named device is
            // selected.
            var log = runner.Steps("event AfterGetDevices [{`name`: `P1`, `deviceId`: `d1`}, {`deviceId`: `x`}, {`name`: `P2`, `deviceId`: `d2`}]");
            Assert.Equal(new[] { "FCombo.items [{\"Value\":\"d1\",\"Caption\":\"P1\"},{\"Value\":\"d2\",\"Caption\":\"P2\"}]", "value FCombo = \"d1\"", "updateview FCombo" }, log);
            var print = runner.Steps("event AfterButtonClick {`Key`: `FButtonPrint`}").Single();
            // Printing goes to the selected device, d1.
            Assert.StartsWith("action btPrint {\"deviceId\":\"d1\",\"content\":\"<C><F>都市大厨房<BR></F></C>", print);
            log = runner.Steps("event AfterButtonClick {`Key`: `F_kd_Button`}");
            // The second button fills F_kd_Combo with four items and selects the one asserted
            // below.
            Assert.Equal(4, log[0].Split(new[] { "\"Value\"" }, System.StringSplitOptions.None).Length - 1);
            Assert.Equal("value F_kd_Combo = \"gggg:hhhh---kkkk++++mmmm===0\"", log[1]);
        }

        [Fact]
        public void PrintDemoPrintsElementsAndTheShopReceipt()
        {
            var runner = Runner();
            runner.Steps("open MOB_PrintDemo PrintDemoEditPlugIn");
            // Each demo button prints one element of a different type under MOB_PrintDemo, with an
            // empty header and footer.
            Assert.Equal(new[] { "print {`TemplateId`:`MOB_PrintDemo`,`Header`:[],`ElementCollection`:[{`Content`:`HelloWorld!`,`Type`:`text`,`Format`:{`AntiWhite`:false,`DoubleWidth`:false}}],`Footer`:[]}".Replace('`', '"') }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            Assert.Contains("\"Content\":\"123456789012\",\"Type\":\"barcode1d\"", runner.Steps("event AfterButtonClick {`Key`: `FButton1`}").Single());
            Assert.Contains("\"Type\":\"barcode2d\"", runner.Steps("event AfterButtonClick {`Key`: `FButton2`}").Single());
            Assert.Contains("ico_xtsz_2.gif\",\"Type\":\"picture\"", runner.Steps("event AfterButtonClick {`Key`: `FButton3`}").Single());
            var receipt = runner.Steps("event AfterButtonClick {`Key`: `FButton4`}").Single();
            // The receipt uses its own template, with a header whose text has AntiWhite and
            // DoubleWidth both on, six Columns entries and a dashed footer.
            Assert.StartsWith("print {\"TemplateId\":\"MOB_PrintShop\",\"Header\":[{\"Content\":\"示例商城\",\"Type\":\"text\",\"Format\":{\"AntiWhite\":true,\"DoubleWidth\":true}}", receipt);
            Assert.Equal(6, receipt.Split(new[] { "\"Columns\"" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("\"Footer\":[{\"Content\":\"----------------------------\"", receipt);
            // FBtPrint sends btPrint content without a device id.
            Assert.StartsWith("action btPrint {\"content\":\"<C><F>都市大厨房", runner.Steps("event AfterButtonClick {`Key`: `FBtPrint`}").Single());
        }

        [Fact]
        public void CodeScanPutsTheScannedTextInFCode()
        {
            var runner = Runner();
            runner.Steps("open MOB_Scan TestCodeScanEdit");
            Assert.Equal(new[] { "codescan" }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            // The text carried by AfterCodeScan lands in FCode.
            Assert.Equal(new[] { "value FCode = \"X\"" }, runner.Steps("event AfterCodeScan `X`"));
        }

        [Fact]
        public void WorkflowPathShowsTheFirstInstanceAndNothingWithoutRows()
        {
            var runner = Runner("{ 'store': { 't_wf_pibimap': [ { 'FPROCINSTID': 'P1' }, { 'FPROCINSTID': 'P2' } ] } }");
            runner.Steps("open MOB_Path TestShowWorkflowPath");
            // Only the first FPROCINSTID row is shown, under a fixed title.
            Assert.Equal(new[] { "workflowpath P1 审批路线测试" }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            // Emptying the table makes the same click log nothing.
            runner.Host.Store.Rows("t_wf_pibimap").Clear();
            Assert.Empty(runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
        }

        [Fact]
        public void HtmlViewBindsTheLayerAndAnswersClientRequests()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_Html TestHtmlViewEdit");
            // Opening binds the client event on F_MOB_HtmlView_BT, loads the HTML and hides the
            // view; log[0] is not checked.
            Assert.StartsWith("action doClientAction {\"actionName\":\"bindEvent\",\"clientEvent\":{\"targetKey\":\"F_MOB_HtmlView_BT\"", log[1]);
            Assert.StartsWith("F_MOB_HtmlView.html {\"Html\":", log[2]);
            Assert.Equal("F_MOB_HtmlView.visible false", log[3]);
            const string web = "showform mob_dbhtmltest (MobileShowParameter) MobileOutWeb {\"qfxurl\":\"xxx\"}";
            // An update request from BT1 sets the label, refreshes it and opens the outside web
            // form, which FButton also opens.
            Assert.Equal(new[] { "FLable.value \"待处理任务批次\"", "updateview FLable", web }, runner.Steps("event AfterMobileClientRequest {`Key`: `F_MOB_HtmlView_BT1`, `Value`: `update`}"));
            Assert.Equal(new[] { web }, runner.Steps("event ButtonClick {`Key`: `FButton`}"));
            // A back request from BT2 is ignored, while a back request from BT1 closes the form.
            Assert.Empty(runner.Steps("event AfterMobileClientRequest {`Key`: `F_MOB_HtmlView_BT2`, `Value`: `back`}"));
            Assert.Equal(new[] { "close MOB_Html" }, runner.Steps("event AfterMobileClientRequest {`Key`: `F_MOB_HtmlView_BT1`, `Value`: `back`}"));
        }
    }
}
