/*
 * Drives the bill-tracking mobile form with a scripted runner over a JSON fixture of stored rows
 * and form metadata, then checks the lines each step returns. Each test builds its runner from the
 * shared fixture. Some tests first patch the fixture by plain string replacement, and every test
 * then turns single quotes into double quotes. The form is opened with a form id, a bill id and a
 * lookup direction. The tests read the bill-type picker items and the last script line that loads
 * the bill cards. Later steps reuse the same runner, so they act on the state the open left
 * behind.
 */
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class BillTrackTests
    {
        /// <summary>
        /// Single quotes keep the JSON readable inside a verbatim string; every test swaps them for
        /// double quotes before use. The link rows join SO 1 to DN 21 and DN 22. The configuration
        /// rows list the DN fields a card may show. A FieldPermission row refuses FAmount on DN to
        /// user 100, and a BOS_CvpMkField row marks FCustomerId. The expected cards carry neither
        /// FPhoto nor FDate, although both are configured.
        /// </summary>
        private const string Data = @"{
          'store': {
            'BOS_BillLink': [
              { 'SourceFormId': 'SO', 'SourceBillId': 1, 'TargetFormId': 'DN', 'TargetBillId': 21, 'TargetEntity': 'FEntity', 'TargetEntryId': 211 },
              { 'SourceFormId': 'SO', 'SourceBillId': 1, 'TargetFormId': 'DN', 'TargetBillId': 22, 'TargetEntity': 'FEntity', 'TargetEntryId': 221 } ],
            'SO': [ { 'Id': 1, 'FBillNo': 'SO1', 'FDate': '2024-03-01T00:00:00' } ],
            'DN': [
              { 'Id': 21, 'FBillNo': 'DN1', 'FPhoto': 'p1.png', 'FDate': '2024-03-05T00:00:00', 'FCustomerId': { 'Id': 1, 'Name': 'Acme' }, 'FAmount': 1200, 'Entity': [ { 'Id': 211, 'FMaterialId': { 'Id': 7, 'Name': 'Tea' } } ] },
              { 'Id': 22, 'FBillNo': 'DN2', 'FDate': '2024-03-06T00:00:00', 'FCustomerId': { 'Id': 1, 'Name': 'Acme' }, 'FAmount': 800, 'Entity': [ { 'Id': 221, 'FMaterialId': { 'Id': 8, 'Name': 'Jam' } } ] } ],
            'BAS_MobileFormConfig': [ { 'Id': 1, 'FBILLType': 'DN', 'FFORMID': 'BAS_MobileFormConfig', 'BAS_MobileFormConfigEntry': [
              { 'FFIELDKEY': 'FPhoto', 'IsHeadField': true, 'FHEADKEYFIELD': true }, { 'FFIELDKEY': 'FCustomerId', 'IsHeadField': true, 'FHEADKEYFIELD': true }, { 'FFIELDKEY': 'FDate', 'IsHeadField': false, 'FHEADKEYFIELD': true },
              { 'FFIELDKEY': 'FAmount', 'IsHeadField': true, 'FHEADKEYFIELD': true }, { 'FFIELDKEY': 'FMaterialId', 'IsHeadField': true, 'FHEADKEYFIELD': true } ] } ],
            'FieldPermission': [ { 'UserId': 100, 'FormId': 'DN', 'FieldKey': 'FAmount', 'Allowed': false } ],
            'BOS_CvpMkField': [ { 'FormId': 'DN', 'FieldKey': 'FCustomerId', 'CanShow': true } ]
          },
          'forms': {
            'SO': { 'caption': 'Order', 'fields': [ { 'key': 'FBillNo' }, { 'key': 'FDate', 'type': 'createdate', 'name': 'Date' } ] },
            'DN': { 'caption': 'Notice', 'entities': [ { 'key': 'FEntity' } ], 'fields': [
              { 'key': 'FBillNo' }, { 'key': 'FPhoto', 'type': 'image', 'name': 'Photo' }, { 'key': 'FDate', 'type': 'createdate', 'name': 'Date' }, { 'key': 'FCustomerId', 'type': 'basedata', 'name': 'Customer' },
              { 'key': 'FAmount', 'name': 'Amount' }, { 'key': 'FMaterialId', 'type': 'basedata', 'name': 'Material', 'entity': 'FEntity' } ] }
          }
        }";

        /// <summary>
        /// The lookup type goes in as a JSON enum object whose quotes are written as backticks. A
        /// null lookup leaves the parameter out entirely, which the last test relies on.
        /// </summary>
        private static string Open(string formId, int fid, string lookup)
            => "open BOS_MOB_BillTrack MobileTrackEdit formId=" + formId + " fid=" + fid + (lookup == null ? "" : " lookupType={`type`:`Enum_LookUpType`,`value`:`" + lookup + "`}");

        [Fact]
        public void DownLookupListsLinkedBillsWithCountsAndHiddenFieldsAndOpensACard()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            var log = runner.Steps(Open("SO", 1, "DownLookup"));
            // The caption counts the linked bills: two DN links from SO 1 give "Notice (2)".
            Assert.Contains("FBILLTYPESELECT.items [{`Value`:`DN`,`Caption`:`Notice (2)`}]".Replace('`', '"'), log);
            // Both cards mask Customer with four stars and Amount with three, and each takes
            // Material from its bill's single entry row. The comparison is against the last script
            // line, so any earlier card load is ignored.
            Assert.Equal("js MOB_TrackTpl.loadbillCards {`kdid`:`FBILLLISTLAYOUT`,`list`:[{`billId`:`21`,`row`:[{`text`:`DN1`},{`text`:`Customer: ****`},{`text`:`Amount: ***`},{`text`:`Material: Tea`}]},{`billId`:`22`,`row`:[{`text`:`DN2`},{`text`:`Customer: ****`},{`text`:`Amount: ***`},{`text`:`Material: Jam`}]}]}".Replace('`', '"'),
                log.Last(l => l.StartsWith("js ")));
            // The mask layout is shown. Clicking FMKCTL reloads the cards with the real customer
            // name. A cardClick whose value is a bill id opens that DN bill and returns nothing
            // else.
            Assert.Contains("FMKFLOWLAYOUT.visible true", log);
            Assert.Contains("Customer: Acme", runner.Steps("event LabelClick {`Key`: `FMKCTL`}").Single(l => l.StartsWith("js ")));
            Assert.Equal(new[] { "showform DN (MobileBillShowParameter) pkey=22" }, runner.Steps("event AfterMobileClientRequest {`Key`: `cardClick`, `Value`: `22`}"));
        }

        [Fact]
        public void EachCardHidesTheFieldsThatItsBillsMainOrganisationRefuses()
        {
            // Gives DN a main organisation field FOrgId, puts bill 21 in org 1 and bill 22 in org
            // 2, and limits the FAmount refusal to org 1.
            var runner = Play.With(Data.Replace("'FAmount': 1200,", "'FAmount': 1200, 'FOrgId': { 'Id': 1 },").Replace("'FAmount': 800,", "'FAmount': 800, 'FOrgId': { 'Id': 2 },")
                .Replace("'Allowed': false }", "'Allowed': false, 'OrgId': 1 }").Replace("'DN': { 'caption': 'Notice',", "'DN': { 'caption': 'Notice', 'mainOrg': 'FOrgId',")
                .Replace("{ 'key': 'FAmount', 'name': 'Amount' }", "{ 'key': 'FAmount', 'name': 'Amount' }, { 'key': 'FOrgId', 'type': 'org' }").Replace('\'', '"'));
            var js = runner.Steps(Open("SO", 1, "DownLookup")).Last(l => l.StartsWith("js "));
            // Only bill 21, in the refusing org, masks Amount; bill 22 shows its 800, while
            // Customer stays masked on both.
            Assert.Contains("{`billId`:`21`,`row`:[{`text`:`DN1`},{`text`:`Customer: ****`},{`text`:`Amount: ***`}".Replace('`', '"'), js);
            Assert.Contains("{`billId`:`22`,`row`:[{`text`:`DN2`},{`text`:`Customer: ****`},{`text`:`Amount: 800`}".Replace('`', '"'), js);
        }

        [Fact]
        public void UpLookupShowsTheSourceBillWithItsNumberAndDate()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            // Opening DN 22 upward finds its single source bill through the same link rows, read
            // from the target side.
            var log = runner.Steps(Open("DN", 22, "UpLookup"));
            Assert.Contains("FBILLTYPESELECT.items [{`Value`:`SO`,`Caption`:`Order (1)`}]".Replace('`', '"'), log);
            // SO has no mobile configuration rows, yet its card shows the bill number and the
            // createdate field, reduced to the date without a time.
            Assert.Equal("js MOB_TrackTpl.loadbillCards {`kdid`:`FBILLLISTLAYOUT`,`list`:[{`billId`:`1`,`row`:[{`text`:`SO1`},{`text`:`Date: 2024-03-01`}]}]}".Replace('`', '"'), log.Last(l => l.StartsWith("js ")));
        }

        [Fact]
        public void UpLookupOfAFormWithNoBillNumberShowsItsDateAlone()
        {
            // An empty billNo setting on SO drops the number line, and the date line stays on its
            // own.
            var runner = Play.With(Data.Replace("'SO': { 'caption': 'Order',", "'SO': { 'caption': 'Order', 'billNo': '',").Replace('\'', '"'));
            var log = runner.Steps(Open("DN", 22, "UpLookup"));
            Assert.Equal("js MOB_TrackTpl.loadbillCards {`kdid`:`FBILLLISTLAYOUT`,`list`:[{`billId`:`1`,`row`:[{`text`:`Date: 2024-03-01`}]}]}".Replace('`', '"'), log.Last(l => l.StartsWith("js ")));
        }

        [Fact]
        public void NoLookupTypeShowsNothingAndADeniedListShowsNoCards()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            // Without a lookup type, no card script runs at all.
            Assert.DoesNotContain(runner.Steps(Open("SO", 1, null)), l => l.StartsWith("js "));
            // The ListViewDenied row is added straight into the store after the first open; the
            // form is then closed and reopened, so the new open reads it.
            runner.Host.Store.Rows("ListViewDenied").Add(new Kingdee.BOS.Orm.DataEntity.DynamicObject { ["UserId"] = 100, ["FormId"] = "DN" });
            var log = runner.Steps("close", Open("SO", 1, "DownLookup"));
            Assert.Contains("FBILLTYPESELECT.items [{`Value`:`DN`,`Caption`:`Notice (2)`}]".Replace('`', '"'), log);
            // The picker still counts both DN bills, but every card load sends an empty list.
            Assert.All(log.Where(l => l.StartsWith("js ")), l => Assert.Equal("js MOB_TrackTpl.loadbillCards {`kdid`:`FBILLLISTLAYOUT`,`list`:[]}".Replace('`', '"'), l));
        }
    }
}
