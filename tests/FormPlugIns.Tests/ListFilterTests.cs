/*
 * Drives the mobile list filter through a scripted runner. Each test opens the MOB_SOList list,
 * then opens MOB_ListFilter on top of it with the ListFilterEdit plug-in. It feeds the filter
 * input and button events, then reads the FilterParameter held by the list form underneath. The
 * JSON fixture supplies the context organisation, the store rows, the form metadata and the F8
 * list plug-in binding that the organisation picker needs. Open and Filter rely on the list being
 * the first open form, so the filter must be opened after it. The assertions check the runner's
 * text log as well as the resulting filter rows, filter string and organisation list.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.FormPlugIns.ListFilter;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Orm.DataEntity;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ListFilterTests
    {
        /// <summary>
        /// Single quotes keep the fixture readable, and they are swapped for double quotes before
        /// parsing. MOB_SOList declares six query fields, but the layout test shows inputs for only
        /// five, because the mulbasedata FTags gets none. advanceFilterOrganSet 0 starts with the
        /// current organisation only. Three organisations exist, so the scope picker is shown
        /// unless a test turns multiOrg off.
        /// </summary>
        private const string Data = @"{
          'context': { 'orgId': 1, 'orgName': 'Head office' },
          'store': {
            'MOB_SOList': [
              { 'Id': 1, 'FUseOrgId': 1, 'FBillNo': 'SO001', 'FQty': 3, 'FCustId': { 'Id': 7, 'Name': 'Acme' } },
              { 'Id': 2, 'FUseOrgId': 1, 'FBillNo': 'SO002', 'FQty': 8, 'FCustId': { 'Id': 8, 'Name': 'Blue' } },
              { 'Id': 3, 'FUseOrgId': 2, 'FBillNo': 'PO003', 'FQty': 4, 'FCustId': { 'Id': 8, 'Name': 'Blue' } } ],
            'BD_Customer': [ { 'Id': 7, 'Name': 'Acme' }, { 'Id': 8, 'Name': 'Blue' } ],
            'ORG_Organization': [ { 'Id': 1, 'Name': 'Head office' }, { 'Id': 2, 'Name': 'East' }, { 'Id': 3, 'Name': 'West' } ],
            'ORG_Organizations': [ { 'Id': 1, 'FOrgId': 1, 'FName': 'Head office' }, { 'Id': 2, 'FOrgId': 2, 'FName': 'East' }, { 'Id': 3, 'FOrgId': 3, 'FName': 'West' } ]
          },
          'forms': {
            'MOB_SOList': { 'list': true, 'fields': [
                { 'key': 'FBillNo' }, { 'key': 'FQty', 'type': 'integer' }, { 'key': 'FCustId', 'type': 'basedata', 'lookup': 'BD_Customer' },
                { 'key': 'FIsFree', 'type': 'checkbox', 'name': 'Gift' }, { 'key': 'FDate', 'type': 'date' }, { 'key': 'FTags', 'type': 'mulbasedata' } ],
              'layout': { 'FList': { 'type': 'list', 'queryFields': [ 'FBillNo', 'FQty', 'FCustId', 'FIsFree', 'FDate', 'FTags' ], 'advanceFilterOrganSet': 0 } } },
            'MOB_ListFilter': { 'fields': [ { 'key': 'FFilterOrgType', 'type': 'combo' } ] },
            'MOB_F8List': { 'layout': { 'FList': { 'type': 'list', 'columns': [ 'FName' ] } } }
          },
          'plugins': { 'MOB_F8List': 'F8BaseList' }
        }";

        /// <summary>
        /// Every test opens the filter after the list so that the filter's answer lands on that
        /// list.
        /// </summary>
        private const string OpenFilter = "open MOB_ListFilter ListFilterEdit";

        /// <summary>
        /// The optional data lets a test alter the fixture by plain string replacement. The quote
        /// swap must happen here, because Data uses single quotes that JSON rejects.
        /// </summary>
        private static Runner Open(string data = Data)
        {
            var runner = Play.With(data.Replace('\'', '"'));
            runner.Steps("open MOB_SOList -", OpenFilter);
            return runner;
        }

        /// <summary>
        /// OpenForms[0] is the list opened first; the cast would fail if another form were at index
        /// 0.
        /// </summary>
        private static FilterParameter Filter(Runner runner) => ((MobileListView)runner.Host.OpenForms[0]).Model.FilterParameter;

        /// <summary>
        /// OfType keeps only the rows this filter adds, so plain FilterRow entries added elsewhere
        /// (see the last test) are left out.
        /// </summary>
        private static List<MobileFilterRow> Rows(Runner runner) => Filter(runner).FilterRows.OfType<MobileFilterRow>().ToList();

        [Fact]
        public void OkFillsTheListFilterWithTheInputsRowsAndTheCurrentOrganisationThenCloses()
        {
            var runner = Open();
            // FQty_1 and FQty_3 are the start and end inputs of the quantity range; FQty_2 is only
            // the caption between them.
            var log = runner.Steps("set FBillNo `SO00`", "set FQty_1 1", "set FQty_3 5", "event ButtonClick {`Key`: `FOK`}");
            Assert.Contains("close MOB_ListFilter", log);
            // Single requires exactly one log line starting with "return ". Only its prefix is
            // pinned, so JSON properties after FilterString are not checked.
            Assert.StartsWith("return {\"FilterString\":\"FBillNo like '%SO00%' AND FQty >= '1' AND FQty <= '5'\"", log.Single(l => l.StartsWith("return ")));
            // The empty customer, gift and date inputs add no row; the range adds two.
            Assert.Equal(new[] { "FBillNo 17 SO00", "FQty_1 39 1", "FQty_3 16 5" }, Rows(runner).Select(r => r.FieldSplitId + " " + r.CompareType.Id + " " + r.Value));
            // With advanceFilterOrganSet 0, the isolation list holds only the context
            // organisation, 1.
            Assert.Equal(new long[] { 1 }, Filter(runner).IsolationOrgList);
            // The refresh appends the isolation as FUseOrgId in (1). Row 2 fails FQty <= 5, and
            // row 3 fails both the bill-number pattern and the organisation, which leaves only Id
            // 1.
            Assert.Contains("list MOB_SOList page 1: [1] where FBillNo like '%SO00%' AND FQty >= '1' AND FQty <= '5' AND FUseOrgId in (1)", runner.Steps("event OnEntityRefresh {}"));
        }

        [Fact]
        public void CloseLeavesTheListFilterAndASingleOrganisationHidesTheScope()
        {
            // With multiOrg false, the filter hides the FFlowFilterOrg scope panel while it opens.
            var runner = Open(Data.Replace("'orgId': 1,", "'orgId': 1, 'multiOrg': false,"));
            Assert.Contains("FFlowFilterOrg.visible false", runner.Log);
            // Skip(1) drops the first log line, which comes from the set step, leaving only the
            // close. Closing with FCLOSE passes nothing back, so the list's filter stays empty.
            Assert.Equal(new[] { "close MOB_ListFilter" }, runner.Steps("set FBillNo `SO00`", "event ButtonClick {`Key`: `FCLOSE`}").Skip(1));
            Assert.Empty(Filter(runner).FilterRows);
            Assert.Equal("", Filter(runner).FilterString);
        }

        [Fact]
        public void ThePickerLabelCountsChosenOrganisationsNamesOneAndAClearResetsIt()
        {
            var runner = Open();
            // An empty organisation scope is refused and logged as a cancelled edit.
            Assert.Contains("edit cancelled FFilterOrgType", runner.Steps("set FFilterOrgType ``"));
            // Scope 2 is the value later found among the list's open parameters after OK.
            runner.Steps("set FFilterOrgType 2");
            // The picker label opens ORG_Organizations through F8BaseList, limited by an in-clause
            // to the permitted organisations 1, 2 and 3.
            Assert.Contains("list ORG_Organizations page 1: [1,2,3] where FORGID in(1,2,3)", runner.Steps("event LabelClick {`Key`: `FLabCustomOrgF8`}"));
            var log = runner.Steps("event EntityRowClick {`Row`: 2}", "event EntityRowClick {`Row`: 3}", "event ButtonClick {`Key`: `navok`}");
            // With two rows chosen, the label shows a count in HTML rather than names.
            Assert.Equal("FLabCustomOrgName.html \"已选 <span class='selected-count'>2</span> 个\"", log.Last());
            log = runner.Steps("event LabelClick {`Key`: `FLabCustomOrgName`}", "event ButtonClick {`Key`: `Clear`}");
            // Clear, reached from the name label, resets the label to its placeholder markup.
            Assert.Equal("FLabCustomOrgName.html \"<span class='no-selected'>请选择组织</span>\"", log.Last());
            log = runner.Steps("event LabelClick {`Key`: `FLabCustomOrgF8`}", "event EntityRowClick {`Row`: 2}", "event ButtonClick {`Key`: `navok`}");
            // A single chosen organisation is shown by name instead of a count; row 2 is East, Id
            // 2.
            Assert.Equal("FLabCustomOrgName.html \"East\"", log.Last());
            runner.Steps("event ButtonClick {`Key`: `FOK`}");
            // OK puts the chosen Id into IsolationOrgList in place of the context organisation 1.
            Assert.Equal(new long[] { 2 }, Filter(runner).IsolationOrgList);
            Assert.Equal("2", ((MobileListView)runner.Host.OpenForms[0]).OpenParameter.GetCustomParameter("FFilterOrgType"));
        }

        [Fact]
        public void ALayoutSetToAllOrganisationsStartsWithEveryPermittedOne()
        {
            // advanceFilterOrganSet 1 preselects every permitted organisation, so the label
            // already shows a count of 3 as the filter opens.
            var runner = Open(Data.Replace("'advanceFilterOrganSet': 0", "'advanceFilterOrganSet': 1"));
            Assert.Contains("FLabCustomOrgName.html \"已选 <span class='selected-count'>3</span> 个\"", runner.Log);
            runner.Steps("event ButtonClick {`Key`: `FOK`}");
            Assert.Equal(new long[] { 1, 2, 3 }, Filter(runner).IsolationOrgList);
        }

        [Fact]
        public void TheServiceBuildsAnInputADividerAComboOrARangeForEachSupportedField()
        {
            var runner = Open();
            var layout = runner.Host.Top.LayoutInfo;
            // SkipWhile drops the form's fixed controls before the first generated input, so only
            // the generated sequence is compared.
            var keys = layout.Appearances.Select(a => a.Key).SkipWhile(k => k != "FBillNo").ToList();
            // Each field gets its own appearance plus a _LINE divider. The integer range adds a
            // _TITLE caption and _1, _2 and _3 pieces. The checkbox gets a _TITLE before its
            // combo. FTags gets nothing.
            Assert.Equal(new[] { "FBillNo", "FBillNo_LINE", "FQty", "FQty_TITLE", "FQty_1", "FQty_2", "FQty_3", "FQty_LINE", "FCustId", "FCustId_LINE",
                "FIsFree_TITLE", "FIsFree", "FIsFree_LINE", "FDate", "FDate_LINE" }, keys);
            Assert.IsType<TextFieldAppearance>(layout.GetAppearance("FBillNo"));
            Assert.IsType<DateFieldAppearance>(layout.GetAppearance("FDate"));
            // The range key itself names a flow panel that holds its title and three pieces.
            Assert.IsType<FlowLayoutPanelAppearance>(layout.GetAppearance("FQty"));
            Assert.Equal("~", ((ControlAppearance)layout.GetAppearance("FQty_2")).Caption.ToString());
            Assert.Equal("开始", layout.GetFieldAppearance("FQty_1").EmptyText.ToString());
            // The checkbox's caption comes from the field's name in the fixture, 'Gift'.
            Assert.Equal("Gift", ((ControlAppearance)layout.GetAppearance("FIsFree_TITLE")).Caption.ToString());
            // The checkbox becomes a combo with two items whose values are 1 and 0, so either
            // state can be asked for.
            var items = (DynamicObjectCollection)((ComboField)layout.GetFieldAppearance("FIsFree").Field).EnumObject["Items"];
            Assert.Equal(new[] { "是=1", "否=0" }, items.Select(i => i["Caption"] + "=" + i["Value"]));
            // The customer becomes an editable base data input under the field's own key and names.
            var customer = layout.GetFieldAppearance("FCustId");
            Assert.IsType<EditBaseDataFieldAppearance>(customer);
            // PropertyName drops the leading F of the key, while Key and FieldName keep it. The
            // lookup form comes from the fixture's lookup entry.
            Assert.Equal(new[] { "FCustId", "CustId", "FCustId", "BD_Customer" },
                new[] { customer.Field.Key, customer.Field.PropertyName, customer.Field.FieldName, ((BaseDataField)customer.Field).LookUpObject.FormId });
            // Generated fields are attached to the FBillHead entity of the filter form's business
            // info.
            Assert.Equal("FBillHead", runner.Host.Top.BusinessInfo.GetField("FCustId").Entity.Key);
        }

        [Fact]
        public void MobileRowsAreReplacedOnOkAndRestoredOnReopeningWhileOtherRowsStay()
        {
            // The list is opened by hand so that a foreign row can be added to its filter before
            // the filter form exists.
            var runner = Play.With(Data.Replace('\'', '"'));
            runner.Steps("open MOB_SOList -");
            // A plain FilterRow, not a MobileFilterRow, stands for a row set by other code, and
            // the filter must keep it.
            var other = new FilterRow { FilterField = new FilterField { FieldName = "FQty" }, CompareType = new FilterMetaData().GetCompareTypesByID("39"), Value = "5" };
            Filter(runner).FilterRows.Add(other);
            // The customer gets both a picked object and typed FCustId_Text. The text, not the Id,
            // drives the subquery asserted next.
            runner.Steps(OpenFilter, "set FBillNo `SO`", "set FCustId {`Id`: 8, `Name`: `Blue`}", "set FCustId_Text `Bl`", "event ButtonClick {`Key`: `FOK`}");
            // The foreign row stays first in the joined string, and the mobile rows follow it in
            // input order.
            Assert.Equal("FQty >= '5' AND FBillNo like '%SO%' AND FCustId in (select FID from BD_Customer where FName like '%Bl%')", Filter(runner).FilterString);
            Assert.Equal(new[] { "FBillNo SO", "FCustId Bl" }, Rows(runner).Select(r => r.FieldSplitId + " " + r.Value));
            // Only row 2 passes: quantity 8 >= 5, bill number containing SO, customer Blue
            // matching Bl, and organisation 1.
            Assert.Contains("list MOB_SOList page 1: [2] where " + Filter(runner).FilterString + " AND FUseOrgId in (1)", runner.Steps("event OnEntityRefresh {}"));
            // Reopening the filter restores its inputs from the mobile rows already on the list.
            Assert.Contains("value FBillNo = \"SO\"", runner.Steps(OpenFilter));
            // The customer row keeps the picked object as SelectObject, here Id 8.
            Assert.Equal(8, ((DynamicObject)Rows(runner)[1].SelectObject)["Id"]);
            // The chosen customer comes back with its typed text.
            runner.Steps("set FBillNo `SO00`", "event ButtonClick {`Key`: `FOK`}");
            // A second OK replaces the mobile rows instead of appending to them, and the untouched
            // customer row is rebuilt with the same text.
            Assert.Equal(new[] { "FBillNo SO00", "FCustId Bl" }, Rows(runner).Select(r => r.FieldSplitId + " " + r.Value));
            // Assert.Same shows that the foreign row object itself is still at index 0.
            Assert.Same(other, Filter(runner).FilterRows[0]);
        }
    }
}
