/*
 * Runs demo and test form plug-ins through the Play runner and checks the log lines, model values
 * and store rows they produce. The shared data gives a current user and organisation, one label
 * row, and two sale-list rows that differ in status, date and organisation. It also gives form
 * metadata for bills, an operation plug-in, a validator and list layouts. Each test opens one
 * plug-in by its name relative to Kingdee.BOS.Mobile.FormPlugIns, fires events and reads the
 * result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class DemoTests
    {
        /// <summary>
        /// Row 1 has status C and the context organisation 10004, and row 2 has status A and
        /// organisation 10005; the sale-list tests rely on this split for colours, icons and the
        /// organisation filter.
        /// </summary>
        private const string Data = @"{
          'context': { 'userId': 100, 'orgId': 10004 },
          'store': {
            'DEMO_Label': [ { 'Id': 1 } ],
            'DEMO_SaleList': [
              { 'Id': 1, 'FDOCUMENTSTATUS': 'C', 'FDATE': '2024-03-05', 'fidentityid': 1, 'FUseOrgId': 10004 },
              { 'Id': 2, 'FDOCUMENTSTATUS': 'A', 'FDATE': '2024-03-10', 'fidentityid': 2, 'FUseOrgId': 10005 } ]
          },
          'forms': {
            'DEMO_BillEdit': { 'bill': true, 'entities': [ { 'key': 'FMobileProxyEntryEntity', 'type': 'proxyentry', 'source': 'FEntity' } ] },
            'DEMO_AbcBill': { 'operations': { 'Save': { 'plugins': [ 'Kingdee.BOS.Mobile.FormPlugIns.Demo.abc' ] } } },
            'DEMO_MobBill': { 'bill': true },
            'DEMO_ValidBill': { 'bill': true, 'operations': { 'Save': { 'validators': [ 'Kingdee.BOS.Mobile.FormPlugIns.Demo.ValidatorTest' ] } } },
            'DEMO_GridList': {
              'entities': [ { 'key': 'FMobileList' } ],
              'fields': [ { 'key': 'FName', 'entity': 'FMobileList' } ],
              'layout': { 'FMobileList': { 'type': 'list' }, 'FMetroView1': {} } },
            'DEMO_SaleList': { 'layout': { 'FList': { 'type': 'list' } } }
          }
        }";

        /// <summary>
        /// The operation and validator tests fire this save more than once on the same form.
        /// </summary>
        private const string Save = "event BarItemClick {`BarItemKey`: `tbSave`}";

        /// <summary>
        /// Single quotes in Data are turned into double quotes before the runner parses it.
        /// </summary>
        private static Example.Runner Runner() => Play.With(Data.Replace('\'', '"'));

        /// <summary>
        /// Plug-in names are given relative to Kingdee.BOS.Mobile.FormPlugIns, so a name such as
        /// Demo.X or Test.X picks a sub-namespace.
        /// </summary>
        private static string Open(string form, string plugin) => "open " + form + " Kingdee.BOS.Mobile.FormPlugIns." + plugin;

        [Fact]
        public void BillEditDemoAddsAndRemovesSourceEntryRowsBehindTheProxy()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_BillEdit", "Demo.BillEditDemoEdit"));
            // Adding a row acts on the source entry FEntity, then refreshes it and the proxy entry
            // that shows it, in that order.
            Assert.Equal(new[] { "newrow FEntity", "updateview FEntity", "updateview FMobileProxyEntryEntity" }, runner.Steps("event ButtonClick {`Key`: `FNewRow`}"));
            runner.Steps("event ButtonClick {`Key`: `FNewRow`}");
            // Deletion takes the first row, index 0.
            Assert.Contains("deleterow FEntity[0]", runner.Steps("event ButtonClick {`Key`: `FDelRow`}"));
            Assert.Equal(1, runner.Host.Top.Model.GetEntryRowCount("FEntity"));
            runner.Steps("event ButtonClick {`Key`: `FDelRow`}");
            // With no rows left, a delete logs nothing.
            Assert.Empty(runner.Steps("event ButtonClick {`Key`: `FDelRow`}"));
            // Editing only refreshes the proxy view.
            Assert.Equal(new[] { "updateview FMobileProxyEntryEntity" }, runner.Steps("event ButtonClick {`Key`: `FEditRow`}"));
        }

        [Fact]
        public void BillTestWarnsOnEveryChangeAndButton()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_BillTest", "Demo.BillTestEdit"));
            // A value change and any button both show the same warning.
            Assert.Contains("warning: 警告框测试。", runner.Steps("set FText abc"));
            Assert.Contains("warning: 警告框测试。", runner.Steps("event ButtonClick {`Key`: `FAny`}"));
        }

        [Fact]
        public void DemoConsoleSetsTheDecimalAndTheButtonIcons()
        {
            var runner = Runner();
            Assert.Contains("FButton1.icon \"addLink.png\"", runner.Steps(Open("DEMO_Console", "Demo.TestCoreConsoleEdit")));
            // The button sets FDecimal to 5000 first and then focuses it.
            Assert.Equal(new[] { "value FDecimal = 5000.0", "FDecimal.focus" }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            var log = runner.Steps("set FText x");
            // A text change gives FButton an icon and FButton1 an image, both from the same
            // picture.
            Assert.Contains("FButton.icon \"addLink.png\"", log);
            Assert.Contains("FButton1.image \"addLink.png\"", log);
        }

        [Fact]
        public void TestMobileFormAnswersOkToItsParentAndCloses()
        {
            var runner = Runner();
            runner.Steps("open DEMO_Parent -", Open("DEMO_Child", "Demo.TestMobileFormEdit"));
            // The answer reaches the parent before the child closes.
            Assert.Equal(new[] { "return \"OK\"", "close DEMO_Child" }, runner.Steps("event AfterButtonClick {`Key`: `FOK`}"));
        }

        [Fact]
        public void OperationPlugInStopsTheFirstSaveOfItsInstanceOnly()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_AbcBill", "Demo.abcedit"), "set FName a");
            // The operation plug-in stops the first save with an interaction message and nothing
            // is stored; the second save goes through and gets the first id, 100001.
            Assert.Equal(new[] { "interaction: 交互异常" }, runner.Steps(Save));
            Assert.Empty(runner.Host.Store.Rows("DEMO_AbcBill"));
            Assert.Equal(new[] { "saved DEMO_AbcBill 100001" }, runner.Steps(Save));
        }

        [Fact]
        public void MobileBillShowsAbcAfterASaveAndTheValidatorAlwaysStopsIt()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_MobBill", "Demo.mobabcedit"));
            // Without validators the save succeeds, and the plug-in shows its message afterwards.
            Assert.Equal(new[] { "saved DEMO_MobBill 100001", "message: abc" }, runner.Steps(Save));
            runner.Steps("close", Open("DEMO_ValidBill", "Demo.mobabcedit"));
            // The validator on DEMO_ValidBill stops every save, not only the first, so both
            // attempts log the same refusal.
            Assert.Equal(new[] { "interaction: 交互异常" }, runner.Steps(Save));
            Assert.Equal(new[] { "interaction: 交互异常" }, runner.Steps(Save));
        }

        [Fact]
        public void SampleFormsShowTheirValuesAndItems()
        {
            var runner = Runner();
            // PKey=1 loads label row 1; the plug-in shows 5555 and also keeps it in the model.
            Assert.Contains("value FLabel_show = \"5555\"", runner.Steps(Open("DEMO_Label", "LabelShowValue") + " PKey=1"));
            Assert.Equal("5555", runner.Host.Top.Model.GetValue("FLabel_show"));
            var items = runner.Steps("close", Open("DEMO_MobileList", "MobileList")).Single(l => l.StartsWith("FMobileListViewEntity.items "));
            // The items are parsed from the JSON after the first space; one text keeps its {0}
            // placeholder as it is.
            Assert.Equal(new[] { "订单查询", "未审核订单 {0}", "我的客户", "商品价格" }, JArray.Parse(items.Substring(items.IndexOf(' '))).Select(i => (string)i["text"]));
            // Opening the XiaoK form logs nothing beyond the close and the open themselves.
            Assert.Equal(new[] { "close DEMO_MobileList", "open DEMO_XiaoK CloudXiaoKEdit" }, runner.Steps("close", Open("DEMO_XiaoK", "CloudXiaoKEdit")));
        }

        [Fact]
        public void WorkPlanSaveLogsTheValuesAndIsnullForEmptyOnes()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_WorkPlan", "MobileWorkPlanEdit"), "set FBeginDate 2024-03-05", "set FEndDate 2024-03-06");
            // An empty content value is logged as isnull instead of a blank.
            Assert.Equal(new[] { "log debug DemoMobilePlugIn beginData:2024-03-05", "log debug DemoMobilePlugIn endDate:2024-03-06", "log debug DemoMobilePlugIn content:isnull" },
                runner.Steps("event AfterButtonClick {`Key`: `FBtnSave`}"));
        }

        [Fact]
        public void AccordionGetsSixChildrenAndLoginBySignWritesSignedLinks()
        {
            var runner = Runner();
            // The accordion panel is given six children on open.
            Assert.Contains("F_KKK_AccordionPanel.ChildrenCount 6", runner.Steps(Open("DEMO_Accordion", "TestAccordionPanel")));
            runner.Steps("close", Open("DEMO_Login", "TestLoginBySign"), "set FAcctID a1", "set FUserName demo", "set FAppID app1", "set FAppSecret s3");
            var log = runner.Steps("event AfterButtonClick {`Key`: `FButton`}");
            var url = log.Single(l => l.StartsWith("FUrl.value "));
            // The timestamp is read back from the link because the plug-in takes it from the
            // current time.
            var time = Regex.Match(url, "timestamp=(\\d+)").Groups[1].Value;
            var values = new[] { "a1", "demo", "app1", "s3", time };
            // Ordinal sorting puts the digit-only timestamp first, then a1, app1, demo and s3,
            // since digits sort before letters and 1 before p.
            Array.Sort(values, StringComparer.Ordinal);
            // The expected sign is the lower-case hex SHA-256 of the UTF-8 bytes of the sorted
            // values, joined without separators.
            var sign = string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(string.Concat(values))).Select(b => b.ToString("x2")));
            Assert.Contains("acctid=a1&username=demo&appid=app1&sign=" + sign + "&timestamp=" + time + "&lcid=2052&formid=Mob_WfTodoList&formtype=mobilelist", url);
            // The second link carries the same sign and differs from the first in its target form.
            Assert.Contains(log, l => l.StartsWith("F_kd_Url.value ") && l.Contains("sign=" + sign) && l.Contains("formid=MOB_DistributionWFBill&formtype=mobileform&pkid=5cab1a32b049d5"));
        }

        [Fact]
        public void CheckboxesInvertTimeIsTonightAndWheelsWriteTheirItems()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_Check", "TestCheckboxEdit"), "set FCheckBox true");
            // The button inverts both check boxes: FCheckBox goes from true to false and
            // FCheckBox1 becomes true.
            Assert.Equal(new[] { "value FCheckBox = false", "value FCheckBox1 = true" }, runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            runner.Steps("close", Open("DEMO_Time", "Test.TestTimePlugin"));
            // The time picker is set to 22:30 of the current day.
            Assert.Equal(DateTime.Today.AddHours(22.5), runner.Host.Top.Model.GetValue("FTimePicker"));
            // The country wheel starts on item 2.
            Assert.Contains("FCountry.currentitem 2", runner.Steps("close", Open("DEMO_Wheel", "TestWheelEdit")));
            // Each wheel writes the text of the item it stopped on into its text field.
            Assert.Contains("value FTxtCountry = \"China\"", runner.Steps("event WheelSelectorScrollingFinished {`Key`: `FCountry`, `CurrentItem`: 4}"));
            Assert.Contains("value FTxtYear = \"1993\"", runner.Steps("event WheelSelectorScrollingFinished {`Key`: `FYear`, `CurrentItem`: 10}"));
            runner.Steps("event WheelDateScrollingFinished {`Key`: `FWheelDate`, `CurrentDate`: `2020-02-29`}");
            // The wheel date is stored as a date value, leap day included.
            Assert.Equal(new DateTime(2020, 2, 29), runner.Host.Top.Model.GetValue("FTxtDate"));
        }

        [Fact]
        public void GridListFillsTheControlsItsLayoutHoldsAndOpensTheConsole()
        {
            var runner = Runner();
            var log = runner.Steps(Open("DEMO_GridList", "Test.TestGridList"));
            // The four list rows are named Name0 to Name3.
            Assert.Equal(new object[] { "Name0", "Name1", "Name2", "Name3" }, Enumerable.Range(0, 4).Select(i => runner.Host.Top.Model.GetValue("FName", i)));
            Assert.Contains(log, l => l.StartsWith("FMetroView1.items [{\"FKey\":\"yingwu\""));
            // Controls that this form's layout lacks are never written.
            Assert.DoesNotContain(log, l => l.Contains("FMobileGridListEntity") || l.Contains("FMobileListViewEntity") || l.Contains("F_kd_MobileProxyEntryEntity"));
            // The metro view key is matched regardless of case, and a click opens the console.
            Assert.Contains("showform MOB_CoreConsole (MobileShowParameter)", runner.Steps("event MetroViewItemClick {`Key`: `fmetroview1`, `ItemId`: `xique`}"));
            // A click on another metro view does nothing.
            Assert.Empty(runner.Steps("event MetroViewItemClick {`Key`: `FMetroView2`, `ItemId`: `xique`}"));
            // A row double-click on the list also opens the console.
            Assert.Contains("showform MOB_CoreConsole (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Key`: `FMobileList`, `Row`: 2}"));
        }

        [Fact]
        public void ListEditShowsCheckBoxesAndPendingOrdersGroupByCustomer()
        {
            var runner = Runner();
            runner.Steps(Open("DEMO_ListEdit", "Test.TestMobileListEdit"));
            // FButton switches the list to show check boxes.
            Assert.Contains("FMobileListViewEntity.showcheckbox true", runner.Steps("event ButtonClick {`Key`: `FButton`}"));
            var value = runner.Steps("close", Open("DEMO_Orders", "Test.TestPendingOrderListEdit")).Single(l => l.StartsWith("FExpandableListView.value "));
            var groups = JArray.Parse(value.Substring(value.IndexOf(' ')));
            // Orders are grouped by customer into three groups with 2, 2 and 3 child rows.
            Assert.Equal(new[] { "甲示例投资有限公司:2", "乙示例投资有限公司:2", "丙示例有限公司:3" }, groups.Select(g => (string)g["FCustomer"] + ":" + ((JArray)g["Children"]).Count));
            // A double-click on a group row opens the order detail with pkey 100001, while one on
            // a child row does nothing.
            Assert.Contains("showform BOS_MOB_OrderDetail (MobileShowParameter) pkey=100001", runner.Steps("event EntityRowDoubleClick {`Key`: `expandablelist_grouprow`, `Row`: 2}"));
            Assert.Empty(runner.Steps("event EntityRowDoubleClick {`Key`: `expandablelist_childrow`, `Row`: 2}"));
        }

        [Fact]
        public void SaleListsColourByStatusLabelDatesAndLimitTheOrganisation()
        {
            var runner = Runner();
            var log = runner.Steps(Open("DEMO_SaleList", "Test.TestSaleBusiness"));
            // The rows with status C and status A get different fore colours.
            Assert.Contains(log, l => l.StartsWith("format[0] ") && l.Contains("\"ForeColor\":\"255,255,0,0\""));
            Assert.Contains(log, l => l.StartsWith("format[1] ") && l.Contains("\"ForeColor\":\"255,32,167,0\""));
            log = runner.Steps("close", Open("DEMO_SaleList", "Test.TestTravelApply"));
            // Month and day are joined by a dot without padding, so the second row shows 3.10. The
            // weekday comes from the row's date and the yes or no icon from its status.
            Assert.Contains(log, l => l.StartsWith("format[0] ") && l.Contains("\"Value\":\"3.5\"") && l.Contains("\"Value\":\"周二\"") && l.Contains("YesBtn.png"));
            Assert.Contains(log, l => l.StartsWith("format[1] ") && l.Contains("\"Value\":\"3.10\"") && l.Contains("\"Value\":\"周日\"") && l.Contains("NoBtn.png"));
            // Only row 1 is listed, since the filter keeps the context organisation 10004.
            Assert.Contains("list DEMO_SaleList page 1: [1] where FUseOrgId in (10004)", runner.Steps("close", Open("DEMO_SaleList", "Test.TestCrmList")));
        }
    }
}
