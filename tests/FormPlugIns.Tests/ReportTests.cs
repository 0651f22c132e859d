/*
 * Drives mobile report form plug-ins through a scripted runner over a JSON fixture of stored
 * tables, per-form report queries and plug-in bindings. Each test builds a fresh runner, opens a
 * form with its plug-in type, feeds events and answers, then checks the returned log lines and
 * values read back from the top form's model. Log lines come back in the order the plug-in acted,
 * so tests index into them by position.
 */
using System;
using System.Linq;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Orders 1 and 2 belong to saler 100 and order 3 to saler 7, so a filter on saler 100
        /// leaves SO1 and SO2; each AH_SaleOrder id has four amounts in stored order. One
        /// t_agent_detail row for 1002 has fqty 0, so the fqty &gt; 0 query keeps a single 1002
        /// row.
        /// </summary>
        private const string Reports = @"{
          'store': {
            'AH_SaleReport': [ { 'FID': 1, 'FBillNo': 'SO1', 'FSALERID': 100 }, { 'FID': 2, 'FBillNo': 'SO2', 'FSALERID': 100 }, { 'FID': 3, 'FBillNo': 'SO3', 'FSALERID': 7 } ],
            'AH_SaleOrder': [
              { 'FID': 1, 'F_AH_Amount2': 12 }, { 'FID': 1, 'F_AH_Amount2': 15 }, { 'FID': 1, 'F_AH_Amount2': 11 }, { 'FID': 1, 'F_AH_Amount2': 14 },
              { 'FID': 2, 'F_AH_Amount2': 6 }, { 'FID': 2, 'F_AH_Amount2': 9 }, { 'FID': 2, 'F_AH_Amount2': 7 }, { 'FID': 2, 'F_AH_Amount2': 8 } ],
            't_agent_sum': [ { 'fid': 1001, 'fname': '华东' }, { 'fid': 1002, 'fname': '华南' } ],
            't_agent_detail': [ { 'fid': 1001, 'fqty': 1, 'fagentname': '张三' }, { 'fid': 1002, 'fqty': 5, 'fagentname': '李四' }, { 'fid': 1002, 'fqty': 0, 'fagentname': '王五' } ]
          },
          'forms': {
            'MOB_SaleReport': { 'reports': { 'FTableField': 'select FBillNo from AH_SaleReport where FID > 0' } },
            'KD_DBALL': { 'reports': { 'F_MOB_TableField': 'select fid, fname from t_agent_sum where fid > 0' } },
            'MOB_dbAgg': { 'reports': { 'F_MOB_TABLEFIELD2': 'select fid, fagentname from t_agent_detail where fqty > 0' } },
            'MOB_AggReport': { 'reports': { 'F_MOB_TABLEFIELD2': 'select fid, fagentname from t_agent_detail where fqty > 0' } }
          },
          'plugins': { 'MOB_dbAgg': 'Kingdee.BOS.Mobile.FormPlugIns.Test.TestMobileReport' }
        }";

        /// <summary>
        /// Every apostrophe becomes a double quote before parsing, so fixture values cannot contain
        /// an apostrophe of their own.
        /// </summary>
        private static Example.Runner Runner(string json) => Play.With(json.Replace('\'', '"'));

        /// <summary>
        /// Expected JSON is written with backticks to avoid escaping inside C# literals, and Q
        /// turns them back into double quotes.
        /// </summary>
        private static string Q(string text) => text.Replace('`', '"');

        [Fact]
        public void SaleReportReloadsTheUsersOrdersForTheYearAndChartsAClickedRow()
        {
            var runner = Runner(Reports);
            runner.Steps("open MOB_SaleReport Kingdee.BOS.Mobile.FormPlugIns.TestSaleReportEdit");
            var model = runner.Host.Top.Model;
            // The click writes the current year first and then runs FTableField's query with the
            // saler filter appended, which is why log[0] and log[1] are checked in that order;
            // saler 100 keeps SO1 and SO2 and drops SO3.
            var log = runner.Steps("event ButtonClick {`Key`: `FYear`}");
            Assert.Equal("value FYear = \"" + DateTime.Now.Year + "\"", log[0]);
            Assert.Equal("report FTableField: select FBillNo from AH_SaleReport where FID > 0 And FSALERID = 100", log[1]);
            Assert.Equal(Q("{`rows`:[[{`FBillNo`:`SO1`}],[{`FBillNo`:`SO2`}]]}"), model.GetValue("FTableField"));
            // Row 1 is the second table row, SO2 with FID 2, so the histogram takes order 2's
            // amounts 6, 9, 7, 8 against the four quarter labels.
            runner.Steps("event TableFieldRowClick {`Key`: `FTableField`, `Row`: 1}");
            var chart = (HistogramChartData)model.GetValue("F_AH_HistogramChartField");
            Assert.Equal(new[] { 6m, 9, 7, 8 }, chart.series[0].data);
            Assert.Equal(new[] { "一季度", "二季度", "三季度", "四季度" }, chart.xAxis.data);
        }

        [Fact]
        public void MobileReportMarksItsTablePicksAMaterialAndOpensARowsDetails()
        {
            var runner = Runner(Reports);
            runner.Steps("open KD_DBALL Kingdee.BOS.Mobile.FormPlugIns.Test.TestMobileReport");
            var model = runner.Host.Top.Model;
            // Opening runs the form's query at once; both 1001 and 1002 pass fid > 0, and the
            // table comes back with multiLine set.
            Assert.Equal(Q("{`rows`:[[{`fid`:1001},{`fname`:`华东`}],[{`fid`:1002},{`fname`:`华南`}]],`multiLine`:true}"), model.GetValue("F_MOB_TableField"));
            Assert.Equal(new[] { "showform MOB_YDWL_LZK (MobileListShowParameter)" }, runner.Steps("event ButtonClick {`Key`: `FButton`}"));
            // The list's answer lands in FText as a long, 2001L, not as an int.
            runner.Steps("return {`MaterialId`: 2001}");
            Assert.Equal(2001L, model.GetValue("FText"));
            // Row 1 picks fid 1002; the detail form gets it as the string "1002", and its query
            // gains "and fid = 1002", leaving the one row with fqty 5.
            var log = runner.Steps("event TableFieldRowClick {`Key`: `F_MOB_TableField`, `Row`: 1}");
            Assert.Equal(Q("showform MOB_dbAgg (MobileShowParameter) {`fid`:`1002`}"), log[0]);
            Assert.Equal("report F_MOB_TABLEFIELD2: select fid, fagentname from t_agent_detail where fqty > 0 and fid = 1002", log[1]);
            var rows = JObject.Parse((string)runner.Host.Top.Model.GetValue("F_MOB_TABLEFIELD2"))["rows"];
            // The plug-in appends 666 to the agent name it shows, so the expected text carries
            // that suffix.
            Assert.Equal("1002 李四666", rows.Single()[0]["fid"] + " " + rows.Single()[1]["fagentname"]);
            Assert.Contains("refresh KD_DBALL", runner.Steps("close"));
        }

        [Fact]
        public void ReportDetailOfAFidThatIsNoNumberIsEmpty()
        {
            var runner = Runner(Reports);
            // The fid passed here is not a plain number, so the plug-in swaps the condition for 1
            // = 0 and the table ends up with no rows.
            var log = runner.Steps("open MOB_AggReport Kingdee.BOS.Mobile.FormPlugIns.Test.TestMobileReport fid=1;drop");
            Assert.Contains("report F_MOB_TABLEFIELD2: select fid, fagentname from t_agent_detail where fqty > 0 and 1 = 0", log);
            Assert.Equal(Q("{`rows`:[]}"), runner.Host.Top.Model.GetValue("F_MOB_TABLEFIELD2"));
        }

        [Fact]
        public void ReportCardsGetSpanDatesAndWithAFourthRowTotalsInTheUsersRegion()
        {
            // The list entity's row count is the only thing the test varies: four rows get spans
            // and totals, three get spans only, two get nothing.
            const string Cards = "{ 'context': { 'locale': 'en-US' }, 'forms': { 'MOB_Card': { 'entities': [ { 'key': 'FMobileListViewEntity', 'rows': 4 } ] } } }";
            var runner = Runner(Cards);
            var log = runner.Steps("open MOB_Card Kingdee.BOS.Mobile.FormPlugIns.Test.ReportCardListPlugIn");
            Assert.Equal(new[] { "FSpanDate[1] = `03.26-03.30`", "FSpanDateName[1] = `本周`", "FSpanDate[2] = `03.01-03.30`", "FSpanDateName[2] = `本月`" }.Select(l => Q("value " + l)), log.Skip(1).Take(4));
            Assert.Contains(Q("value FIncome[3] = `12,300,000,000.00`"), log);
            // The en-US locale in the fixture gives FPay its currency sign and group separators;
            // FIncome uses the same separators with no sign.
            Assert.Contains(Q("value FPay[3] = `$456,000,000.00`"), log);
            Assert.Null(runner.Host.Top.Model.GetValue("FSpanDate", 0));
            // With three rows the log is the first line plus the four span values, five in all,
            // with no totals.
            log = Runner(Cards.Replace("'rows': 4", "'rows': 3")).Steps("open MOB_Card Kingdee.BOS.Mobile.FormPlugIns.Test.ReportCardListPlugIn");
            Assert.Equal(5, log.Count);
            Assert.Single(Runner(Cards.Replace("'rows': 4", "'rows': 2")).Steps("open MOB_Card Kingdee.BOS.Mobile.FormPlugIns.Test.ReportCardListPlugIn"));
        }
    }
}
