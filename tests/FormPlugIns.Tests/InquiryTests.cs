/*
 * Tests the company info, inquiry and quotation plug-ins against a store loaded from JSON. Each
 * test opens a form by plug-in type name, raises button events and compares the logged actions,
 * field values and list rows. The company tests cover the call button on the bill and on the list.
 * The inquiry tests cover labels mapped from codes, row text, calling, the extend panel and
 * opening the quotation. The quotation test covers the count bounds. Every test gets a fresh
 * runner, so open forms and store edits never carry over between tests.
 */
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class InquiryTests
    {
        /// <summary>
        /// Company 1 has two contacts, which shows that the first one is called. Company 2's only
        /// mobile is a single space, which counts as blank. Bill 1 has known codes and two product
        /// rows, one with an empty ProdDec. Bill 2 has an InvoiceReqs that maps to an empty label,
        /// an empty ContactTel and no rows.
        /// </summary>
        private const string Data = @"{
          'store': {
            'SRM_CompanyInfo': [
              { 'Id': 1, 'FORGID': 1, 'CompanyContact': [ { 'ContactMobile': '13800000000' }, { 'ContactMobile': '13900000000' } ] },
              { 'Id': 2, 'FORGID': 2, 'CompanyContact': [ { 'ContactMobile': ' ' } ] } ],
            'SRM_InquiryBill': [
              { 'Id': 1, 'fidentityid': 1, 'IsNeedTaxPrice': true, 'InvoiceReqs': 'Additional', 'TradeConditions': 'OnCredit', 'ContactTel': '0755-8888',
                'SRM_INQUIRYPDT': [ { 'id': 11, 'ProductName': '大枣', 'ProdDec': '特级', 'Qty': 12.5, 'UNIT': 'kg' }, { 'id': 12, 'ProductName': '核桃', 'ProdDec': '', 'Qty': 3, 'UNIT': '箱' } ] },
              { 'Id': 2, 'fidentityid': 0, 'IsNeedTaxPrice': false, 'InvoiceReqs': 'Other', 'TradeConditions': 'OnCash', 'ContactTel': '' } ]
          },
          'forms': {
            'SRM_MOB_Inquiry': { 'entities': [ { 'key': 'FMobileListViewEntity' } ] },
            'SRM_MOB_Quotation': { 'entities': [ { 'key': 'FMobileListViewEntity' } ] }
          }
        }";

        /// <summary>
        /// Left open so each test can append the bill id to PKey.
        /// </summary>
        private const string Inquiry = "open SRM_MOB_Inquiry Kingdee.BOS.Mobile.FormPlugIns.html5.InquiryPricePlugIn PKey=";
        private const string Quotation = "open SRM_MOB_Quotation Kingdee.BOS.Mobile.FormPlugIns.html5.TestPriceQuotationEdit Fid=1";

        /// <summary>
        /// The data uses single quotes to keep the verbatim string readable; they are swapped for
        /// double quotes so the runner gets valid JSON.
        /// </summary>
        private static Example.Runner Runner() => Play.With(Data.Replace('\'', '"'));

        [Fact]
        public void CompanyCallsTheFirstContactFromTheBillAndFromTheList()
        {
            var runner = Runner();
            runner.Steps("open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoEdit PKey=1");
            Assert.Equal(new[] { "action SendCall [\"13800000000\"]" }, runner.Steps("event ButtonClick {`Key`: `FImgCall`}"));
            runner.Steps("close", "open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoList");
            // MenuKey carries the list row index. Index 0 picks company 1, so the list calls the
            // same first contact as the bill.
            Assert.Equal(new[] { "action SendCall [\"13800000000\"]" }, runner.Steps("event AfterButtonClick {`Key`: `FImgCallList`, `MenuKey`: `0`}"));
        }

        [Fact]
        public void CompanyWithABlankNumberIsToldSoOnTheListAndSilentOnTheBill()
        {
            var runner = Runner();
            runner.Steps("open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoList");
            Assert.Equal(new[] { "message: 联系人的移动电话为空！" }, runner.Steps("event AfterButtonClick {`Key`: `FImgCallList`, `MenuKey`: `1`}"));
            // A MenuKey that is not a number logs nothing at all.
            Assert.Empty(runner.Steps("event AfterButtonClick {`Key`: `FImgCallList`, `MenuKey`: `x`}"));
            runner.Steps("close", "open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoEdit PKey=2");
            Assert.Empty(runner.Steps("event ButtonClick {`Key`: `FImgCall`}"));
        }

        [Fact]
        public void CompanyWithNoContactIsToldSoOnTheListAndSilentOnTheBill()
        {
            // Replacing company 2's contact array with an empty one shows that having no contact
            // behaves like a blank number.
            var runner = Play.With(Data.Replace("[ { 'ContactMobile': ' ' } ]", "[]").Replace('\'', '"'));
            runner.Steps("open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoList");
            Assert.Equal(new[] { "message: 联系人的移动电话为空！" }, runner.Steps("event AfterButtonClick {`Key`: `FImgCallList`, `MenuKey`: `1`}"));
            runner.Steps("close", "open SRM_CompanyInfo Kingdee.BOS.Mobile.FormPlugIns.html5.CompanyInfoEdit PKey=2");
            Assert.Empty(runner.Steps("event ButtonClick {`Key`: `FImgCall`}"));
        }

        [Fact]
        public void InquiryShowsItsRequirementsAndRowsAndOpensTheQuotation()
        {
            var runner = Runner();
            var log = runner.Steps(Inquiry + "1");
            // Only lines starting with "value F" are kept, minus the deadline line. That leaves
            // the three labels mapped from IsNeedTaxPrice, InvoiceReqs and TradeConditions.
            Assert.Equal(new[] { "value FQuoteRequest = \"需要报含税价\"", "value FInvoiceRequest = \"增值税发票\"", "value FMode = \"赊销\"" }, log.Where(l => l.StartsWith("value F") && !l.Contains("DeadLine")));
            var rows = (Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)runner.Host.Top.Model.DataObject["MobileListViewEntity"];
            // Each row joins the name, the note prefix with ProdDec, and Qty with two decimals
            // plus UNIT. So 12.5 and kg become "12.50 kg", and an empty ProdDec still leaves the
            // note prefix with nothing after it.
            Assert.Equal(new[] { "大枣 备注:特级 12.50 kg", "核桃 备注: 3.00 箱" }, rows.Select(r => r["Good"] + " " + r["GNotes"] + " " + r["Weight"]));
            Assert.Equal(new[] { "action SendCall [\"0755-8888\"]" }, runner.Steps("event AfterButtonClick {`Key`: `FImgCall`}"));
            // The quotation opens with the bill id passed as the string "1" in its parameters.
            Assert.Equal(new[] { "showform SRM_MOB_Quotation (MobileShowParameter) {\"Fid\":\"1\"}" }, runner.Steps("event AfterButtonClick {`Key`: `FSubmitPrice`}"));
        }

        [Fact]
        public void InquiryExtendButtonTogglesThePanelAndItsArrow()
        {
            var runner = Runner();
            Assert.Contains("FEXTENDPANEL.visible false", runner.Steps(Inquiry + "2"));
            // Take(2) checks only the first two lines of each click: the panel visibility, then
            // the arrow image.
            Assert.Equal(new[] { "FEXTENDPANEL.visible true", "FExtendBtn.value \"btn_up.png\"" }, runner.Steps("event AfterButtonClick {`Key`: `FExtendBtn`}").Take(2));
            Assert.Equal(new[] { "FEXTENDPANEL.visible false", "FExtendBtn.value \"btn_down.png\"" }, runner.Steps("event AfterButtonClick {`Key`: `FExtendBtn`}").Take(2));
        }

        [Fact]
        public void InquiryWithUnknownCodesShowsThemBlankAndCallsNobody()
        {
            var runner = Runner();
            var log = runner.Steps(Inquiry + "2");
            Assert.Equal(new[] { "value FQuoteRequest = \"不需要报含税价\"", "value FInvoiceRequest = \"\"", "value FMode = \"现销\"" }, log.Where(l => l.StartsWith("value F") && !l.Contains("DeadLine")));
            Assert.Empty(runner.Steps("event AfterButtonClick {`Key`: `FImgCall`}"));
        }

        [Fact]
        public void OrderAskPriceListColoursTheTitleByIdentity()
        {
            var log = Runner().Steps("open SRM_InquiryBill Kingdee.BOS.Mobile.FormPlugIns.html5.OrderAskPriceList");
            // Bill 1 (fidentityid 1) and bill 2 (fidentityid 0) get different colour values in
            // their row formats.
            Assert.Contains("255,33,255,255", log.Single(l => l.StartsWith("format[0]")));
            Assert.Contains("255,32,167,255", log.Single(l => l.StartsWith("format[1]")));
        }

        [Fact]
        public void QuotationCountsStayBetweenZeroAndAHundred()
        {
            var runner = Runner();
            runner.Steps(Quotation);
            var rows = (Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)runner.Host.Top.Model.DataObject["MobileListViewEntity"];
            // These names are not in the store data.
            Assert.Equal(new[] { "新疆和田大枣", "日本富士鲸鱼" }, rows.Select(r => r["Good"]));
            runner.Steps("event AfterButtonClick {`Key`: `FButton_CountAdd`, `MenuKey`: `1`}", "event AfterButtonClick {`Key`: `FButton_CountAdd`, `MenuKey`: `1`}", "event AfterButtonClick {`Key`: `FButton_CountReduce`, `MenuKey`: `0`}");
            // Two adds on row 1 raise it from zero to 2 as a decimal. The reduce on row 0 leaves
            // its starting "0" string unchanged, so no count drops below zero.
            Assert.Equal(new object[] { "0", 2m }, rows.Select(r => r["count"]));
            // Setting 100 directly tests the top bound: one more add leaves the int 100 unchanged.
            rows[1]["count"] = 100;
            runner.Steps("event AfterButtonClick {`Key`: `FButton_CountAdd`, `MenuKey`: `1`}");
            Assert.Equal(100, rows[1]["count"]);
        }
    }
}
