/*
 * Covers the lookup (F8) list plug-ins, the group selectors, user organisation isolation and the
 * mobile F8 mapping editor, all against one JSON fixture. The fixture holds customers, customer
 * groups, orders, users, organisations and mapping rows. Each test opens a form under a named
 * plug-in with key=value open parameters, sends events, and checks log lines for list queries,
 * marked rows, returned primary keys and messages. Steps prefixed with "in" target a child form
 * opened by another form. MOB_F8List pages two rows at a time, so four customers are enough to
 * exercise selection across pages.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Xunit;

namespace FormPlugIns.Tests
{
    public class LookupTests
    {
        /// <summary>
        /// pageSize 2 puts customers 11 and 13 on page 1 and 12 and 14 on page 2, in store order.
        /// Customer 12 is the only unapproved, forbidden one, and the only one in organisation 200.
        /// BD_Customer's FGroup is marked isDefault, while BD_Supplier has two unmarked group
        /// fields. Group 1 is the only group with a child (2). Mapping row M0 is flagged FISSYS
        /// '1', and only M1 is the default.
        /// </summary>
        private const string Data = @"{
          'context': { 'userId': 100, 'orgId': 101 },
          'store': {
            'BD_Customer': [
              { 'Id': 11, 'FNumber': 'C11', 'FName': '东方', 'FDocumentStatus': 'C', 'FForbidStatus': 'A', 'FGroup': 1, 'FUseOrgId': 100 },
              { 'Id': 13, 'FNumber': 'C13', 'FName': '南山', 'FDocumentStatus': 'C', 'FForbidStatus': 'A', 'FGroup': 2, 'FUseOrgId': 100 },
              { 'Id': 12, 'FNumber': 'C12', 'FName': '西湖', 'FDocumentStatus': 'A', 'FForbidStatus': 'B', 'FGroup': 3, 'FUseOrgId': 200 },
              { 'Id': 14, 'FNumber': 'C14', 'FName': '北海', 'FDocumentStatus': 'C', 'FForbidStatus': 'A', 'FGroup': 2, 'FUseOrgId': 100 } ],
            'BD_CustomerGroup': [
              { 'Id': 1, 'FNumber': 'G1', 'FName': '华东', 'FParentId': 0 },
              { 'Id': 2, 'FNumber': 'G11', 'FName': '上海', 'FParentId': 1 },
              { 'Id': 3, 'FNumber': 'G2', 'FName': '华南', 'FParentId': 0 } ],
            'SAL_Order': [ { 'Id': 21, 'FBillNo': 'SO-1', 'FDocumentStatus': 'C' }, { 'Id': 22, 'FBillNo': 'SO-2', 'FDocumentStatus': 'A' } ],
            'SEC_User': [
              { 'Id': 100, 'FUserId': 100, 'FName': '张三', 'UserType': 0, 'FPrimaryGroup': { 'Id': 1, 'FName': '销售' } },
              { 'Id': 101, 'FUserId': 101, 'FName': '李四', 'UserType': 0, 'FPrimaryGroup': { 'Id': 1, 'FName': '销售' } },
              { 'Id': 102, 'FUserId': 102, 'FName': '王五', 'UserType': 2, 'FPrimaryGroup': { 'Id': 2, 'FName': '财务' } } ],
            't_sec_userorg': [ { 'FUserId': 100, 'FOrgId': 101 }, { 'FUserId': 101, 'FOrgId': 101 }, { 'FUserId': 102, 'FOrgId': 102 } ],
            'SEC_AdminOrg': [ { 'UserId': 102, 'OrgId': 102 } ],
            'ORG_Organization': [ { 'Id': 101, 'Number': '101', 'Name': '总部' }, { 'Id': 102, 'Number': '102', 'Name': '分部' } ],
            'BOS_FormGroup': [ { 'Id': 'FG1', 'FNumber': '01', 'FName': '基础资料' }, { 'Id': 'FG2', 'FNumber': '02', 'FName': '单据' } ],
            'BOS_ObjectType': [
              { 'Id': 'BD_Customer', 'FNumber': 'BD_Customer', 'FModelTypeId': 400 },
              { 'Id': 'MOB_F8Customer', 'FNumber': 'MOB_F8Customer', 'FModelTypeId': 1400 },
              { 'Id': 'MOB_F8Customer2', 'FNumber': 'MOB_F8Customer2', 'FModelTypeId': 1400 } ],
            'MOB_CustF8List': [
              { 'FID': 'M1', 'FOBJECTTYPEID': 'BD_Customer', 'FMOBILEOBJECTTYPEID': 'MOB_F8Customer', 'FMODIFIERID': 'zhang', 'FMODIFYDATE': '2026-01-01', 'FCLASSNAME': '', 'FISDEFAULT': true, 'FISSYS': '0' },
              { 'FID': 'M2', 'FOBJECTTYPEID': 'BD_Customer', 'FMOBILEOBJECTTYPEID': 'MOB_F8Customer2', 'FMODIFIERID': 'zhang', 'FMODIFYDATE': '2026-01-01', 'FCLASSNAME': '', 'FISDEFAULT': false, 'FISSYS': '0' },
              { 'FID': 'M0', 'FOBJECTTYPEID': 'BD_Customer', 'FMOBILEOBJECTTYPEID': 'MOB_F8Customer', 'FMODIFIERID': 'zhang', 'FMODIFYDATE': '2026-01-01', 'FCLASSNAME': '', 'FISDEFAULT': false, 'FISSYS': '1' } ]
          },
          'forms': {
            'MOB_F8List': { 'layout': { 'FList': { 'type': 'list', 'columns': [ 'FNumber', 'FName', 'FBILLNO' ], 'pageSize': 2 }, 'FFlowRowLeft': {}, 'FFlowRowRight': {} } },
            'BD_Customer': {
              'fields': [ { 'key': 'FDocumentStatus', 'type': 'BillStatus' }, { 'key': 'FForbidStatus' }, { 'key': 'FGroup', 'type': 'Group', 'name': '客户分组', 'lookup': 'BD_CustomerGroup', 'isDefault': 1 } ],
              'groups': [ 'FGroup' ] },
            'BD_Supplier': {
              'fields': [ { 'key': 'FGroupA', 'type': 'Group', 'lookup': 'BD_CustomerGroup' }, { 'key': 'FGroupB', 'type': 'Group', 'lookup': 'BD_CustomerGroup' } ],
              'groups': [ 'FGroupA', 'FGroupB' ] },
            'SAL_Order': { 'numberKey': 'FBillNo', 'fields': [ { 'key': 'FDocumentStatus', 'type': 'BillStatus' } ] },
            'MOB_Parent': { 'fields': [ { 'key': 'FCustomer', 'type': 'BaseData', 'lookup': 'BD_Customer' }, { 'key': 'FObjectTypeId', 'type': 'BaseData', 'lookup': 'BOS_ObjectType' } ] },
            'MOB_CustF8List': {
              'entities': [ { 'key': 'FEntity' } ],
              'fields': [
                { 'key': 'FObjectTypeId', 'type': 'BaseData', 'lookup': 'BOS_ObjectType', 'entity': 'FEntity' },
                { 'key': 'FMobileObjectTypeId', 'type': 'BaseData', 'lookup': 'BOS_ObjectType', 'entity': 'FEntity' },
                { 'key': 'FModifierId', 'type': 'BaseData', 'lookup': 'SEC_User', 'entity': 'FEntity' },
                { 'key': 'FStatus', 'entity': 'FEntity', 'default': 0 } ] }
          },
          'plugins': { 'MOB_F8List': 'F8BaseList', 'MOB_F8GroupSelect': 'F8GroupSelect' }
        }";

        /// <summary>
        /// Each call builds a fresh store from the fixture with the quotes swapped.
        /// </summary>
        private static Runner Runner() => Play.With(Data.Replace('\'', '"'));

        /// <summary>
        /// Single throws unless exactly one log line has the prefix, so each use also checks that
        /// the line appeared only once.
        /// </summary>
        private static string Line(List<string> log, string start) => log.Single(l => l.StartsWith(start));

        /// <summary>
        /// Strips the "return " prefix, parses the rest as a JSON array and joins each row's
        /// PrimaryKeyValue. For example, returned rows 12 and 13 give "12,13".
        /// </summary>
        private static string Ids(string returned) => string.Join(",", Newtonsoft.Json.Linq.JArray.Parse(returned.Substring("return ".Length)).Select(r => (string)r["PrimaryKeyValue"]));

        [Fact]
        public void F8BaseListKeepsMultiSelectChoicesAcrossPagesAndTheSelectedRowsList()
        {
            var runner = Runner();
            // A parent form is opened first so that the lookup list runs on top of it.
            runner.Steps("open MOB_Parent -");
            // SelectedRowIds preselects 11 and 12, though 12 is not on page 1.
            var log = runner.Steps("open MOB_F8List F8BaseList FormId=BD_Customer IsMultiSelect=true SelectedRowIds=11,12");
            Assert.Contains("list BD_Customer page 1: [11,13]", log);
            // Only index 0 (customer 11) is marked, since 12 is on page 2. selectrows indexes
            // count from 0, while event rows count from 1.
            Assert.Contains("FList.selectrows [0]", log);
            // Clicking row 2 adds customer 13, and the SelectedRows menu shows a running count of
            // 3.
            Assert.Contains("FList.buttonMenusProp [{`key`:`SelectedRows`,`name`:`已选（3）`}]".Replace('`', '"'), runner.Steps("event EntityRowClick {`Row`: 2}"));
            // On page 2, index 0 (customer 12) is marked, carried over from the preselection.
            Assert.Contains("FList.selectrows [0]", runner.Steps("event OnEntityPageChange {`PageIndex`: 2}"));
            // Back on page 1, both 11 and 13 are marked, so choices survive paging.
            Assert.Contains("FList.selectrows [0,1]", runner.Steps("event OnEntityPageChange {`PageIndex`: 1}"));
            // The selected-rows view lists the chosen ids through an FID in-filter, still paged
            // two at a time.
            Assert.Contains("list BD_Customer page 1: [11,13] where FID in('11','12','13')", runner.Steps("event ButtonClick {`Key`: `SelectedRows`}"));
            // Removing menu key 0 in that view takes customer 11 out of the choice, as the final
            // return confirms.
            Assert.Contains("action setLayerDialogTitle \"已选（1）\"", runner.Steps("event ButtonClick {`Key`: `FRemoveSeletedRow`, `MenuKey`: `0`}"));
            runner.Steps("close");
            // When the selected-rows page is destroyed, the list recomputes its menu count as 2.
            Assert.Contains("已选（2）", Line(runner.Steps("event OnMobilePageActive {`PageActiveMode`: `Destroyed`}"), "FList.buttonMenusProp"));
            // Confirming returns the remaining choices, 12 and 13.
            Assert.Equal("12,13", Ids(Line(runner.Steps("event ButtonClick {`Key`: `navok`}"), "return ")));
        }

        [Fact]
        public void F8BaseListPreselectsTheParentValueShowsApprovedOnlyAndAnswersClear()
        {
            var runner = Runner();
            // The parent's customer field holds 13.
            runner.Steps("open MOB_Parent -", "set FCustomer {`Id`: 13}");
            // FieldKey ties the list to that field so its value is preselected, and IsShowApproved
            // adds a status filter.
            var log = runner.Steps("open MOB_F8List F8BaseList FormId=BD_Customer FieldKey=FCustomer IsShowApproved=true");
            // The approved filter drops customer 12, which leaves 11 and 13 on page 1.
            Assert.Contains("list BD_Customer page 1: [11,13] where FDocumentStatus = 'C'", log);
            // Customer 13 sits at index 1 of the page.
            Assert.Contains("FList.selectrows [1]", log);
            // Clear answers with the literal Clear and closes the list.
            Assert.Equal(new[] { "return \"Clear\"", "close MOB_F8List" }, runner.Steps("event ButtonClick {`Key`: `Clear`}"));
        }

        [Fact]
        public void F8BaseListSingleSelectMarksOnlyTheNewPickAfterPaging()
        {
            var runner = Runner();
            // In single select, clicking row 1 and then row 2 leaves only the second pick.
            runner.Steps("open MOB_Parent -", "open MOB_F8List F8BaseList FormId=BD_Customer", "event EntityRowClick {`Row`: 1}", "event EntityRowClick {`Row`: 2}");
            var log = runner.Steps("event OnEntityPageChange {`PageIndex`: 1}");
            // After page 1 reloads, only index 1 is marked.
            Assert.Contains("FList.selectrows [1]", log);
            // The right-hand flow panel of row 2 is made visible as the selection mark, addressed
            // by the one-based row.
            Assert.Contains("FList.FFlowRowRight.styleItems[2] {\"display\":\"-webkit-box\"}", log);
            // A double click returns the row's customer, 13, at once.
            Assert.Equal("13", Ids(Line(runner.Steps("event ListRowDoubleClick {`Row`: 2}"), "return ")));
        }

        [Fact]
        public void F8ListFiltersByTheFieldsTheFormHasAndSwapsItsNumberColumn()
        {
            var runner = Runner();
            // SAL_Order has no FForbidStatus field, so IsShowUsed adds no clause, while
            // IsShowApproved still filters on status. The columns come out with the form's number
            // key FBillNo first.
            var log = runner.Steps("open MOB_F8List F8List FormId=SAL_Order IsShowApproved=true IsShowUsed=true");
            Assert.Contains("FList.columns FBillNo,FName,FNumber", log);
            Assert.Contains("list SAL_Order page 1: [21] where FDocumentStatus = 'C'", log);
            runner.Steps("close");
            // BD_Customer does have FForbidStatus, so IsShowUsed filters on FFORBIDSTATUS='A' and
            // customer 12 drops out.
            Assert.Contains("list BD_Customer page 1: [11,13] where FFORBIDSTATUS='A'", runner.Steps("open MOB_F8List F8List FormId=BD_Customer IsShowUsed=true"));
        }

        [Fact]
        public void F8ListOpensAFormWhoseNumberAndNameKeysDifferByCaseFromColumnsTheListLacks()
        {
            // The list keeps only FBILLNO, and SAL_Order's number and name keys differ in case
            // from every column. Opening must still list both orders, unfiltered.
            var runner = Play.With(Data.Replace("'columns': [ 'FNumber', 'FName', 'FBILLNO' ]", "'columns': [ 'FBILLNO' ]")
                .Replace("'SAL_Order': { 'numberKey': 'FBillNo',", "'SAL_Order': { 'numberKey': 'Fnumber', 'nameKey': 'FNAME',").Replace('\'', '"'));
            Assert.Contains("list SAL_Order page 1: [21,22]", runner.Steps("open MOB_F8List F8List FormId=SAL_Order"));
        }

        [Fact]
        public void F8GroupCrumbNavFiltersTheListByThePickedGroup()
        {
            var runner = Runner();
            // F8GroupCrumbNav shows a crumb for the default group dimension, and hasChild true
            // makes it openable.
            var log = runner.Steps("open MOB_F8List F8GroupCrumbNav FormId=BD_Customer");
            Assert.Contains("FList.groupLink [{`id`:`FGroup`,`name`:`客户分组`,`parentId`:``,`hasChild`:true}]".Replace('`', '"'), log);
            // The crumb opens MOB_F8GroupSelect. The arrow is shown only on row 1 (华东), the only
            // top-level group with a child.
            Assert.Contains("FGROUPENTITY.format [{`Key`:`FFlowRightArrow`,`Row`:1,`Visible`:true,`ImageKey`:null,`ForeColor`:null}]".Replace('`', '"'),
                runner.Steps("event BarItemClick {`MenuId`: `FList`, `BarItemKey`: `Mob$GroupCatalogCrumbNav|FGroup|true`}"));
            // Double-clicking a group that has children descends into it, so the entity now shows
            // 上海.
            Assert.Contains("value FName[0] = \"上海\"", runner.Steps("in MOB_F8GroupSelect event EntityRowDoubleClick {`Key`: `FGroupEntity`, `Row`: 1}"));
            runner.Steps("in MOB_F8GroupSelect event EntityRowClick {`Key`: `FGroupEntity`, `Row`: 1}");
            // navok after clicking row 1 picks 上海, closes the selector and reloads the list.
            log = runner.Steps("in MOB_F8GroupSelect event ButtonClick {`Key`: `navok`}");
            Assert.Contains("close MOB_F8GroupSelect", log);
            // Group 2 holds customers 13 and 14.
            Assert.Contains("list BD_Customer page 1: [13,14] where FGroup = '2'", log);
            // The crumb with false clears the group filter and returns to the unfiltered first
            // page.
            Assert.Contains("list BD_Customer page 1: [11,13]", runner.Steps("event BarItemClick {`MenuId`: `FList`, `BarItemKey`: `Mob$GroupCatalogCrumbNav|FGroup|false`}"));
        }

        [Fact]
        public void F8GroupSelectKeepsALeafGroupPickedByClickThenDoubleClick()
        {
            var runner = Runner();
            // 华南 has no children, so the double click leaves the level unchanged and the click's
            // pick stands.
            runner.Steps("open MOB_F8List F8GroupCrumbNav FormId=BD_Customer", "event BarItemClick {`MenuId`: `FList`, `BarItemKey`: `Mob$GroupCatalogCrumbNav|FGroup|true`}",
                "in MOB_F8GroupSelect event EntityRowClick {`Key`: `FGroupEntity`, `Row`: 2}", "in MOB_F8GroupSelect event EntityRowDoubleClick {`Key`: `FGroupEntity`, `Row`: 2}");
            // Group 3 holds only customer 12.
            Assert.Contains("list BD_Customer page 1: [12] where FGroup = '3'", runner.Steps("in MOB_F8GroupSelect event ButtonClick {`Key`: `navok`}"));
        }

        [Fact]
        public void F8GroupSelectSearchesByNameOrNumberAndCutsTheTrailAtACrumb()
        {
            var runner = Runner();
            runner.Steps("open MOB_F8List F8GroupCrumbNav FormId=BD_Customer", "event BarItemClick {`MenuId`: `FList`, `BarItemKey`: `Mob$GroupCatalogCrumbNav|FGroup|true`}");
            // The search matches numbers as well as names: G2 finds only 华南.
            var log = runner.Steps("in MOB_F8GroupSelect set FSearch G2");
            Assert.Equal(new[] { "value FName[0] = \"华南\"" }, log.Where(l => l.StartsWith("value FName")));
            // A null search restores the top level, with 华南 second.
            Assert.Contains("value FName[1] = \"华南\"", runner.Steps("in MOB_F8GroupSelect set FSearch null"));
            // After an empty search, the steps descend into 华东 and click its child 上海.
            runner.Steps("in MOB_F8GroupSelect set FSearch \"\"", "in MOB_F8GroupSelect event EntityRowDoubleClick {`Key`: `FGroupEntity`, `Row`: 1}", "in MOB_F8GroupSelect event EntityRowClick {`Key`: `FGroupEntity`, `Row`: 1}");
            // Clicking crumb 1 cuts the trail back to 华东's level. The trail keeps the dimension
            // and 华东, and the rows show 上海.
            log = runner.Steps("in MOB_F8GroupSelect event BarItemClick {`MenuId`: `FGroupEntity`, `BarItemKey`: `Mob$GroupCatalogCrumbNav|1|true`}");
            Assert.Contains("FGROUPENTITY.groupLink [{`id`:`FGroup`,`name`:`客户分组`,`parentId`:``,`hasChild`:true},{`id`:`1`,`name`:`华东`,`parentId`:`FGroup`,`hasChild`:true}]".Replace('`', '"'), log);
            Assert.Contains("value FName[0] = \"上海\"", log);
        }

        [Fact]
        public void F8GroupServiceTakesTheDefaultDimensionElseTheFirst()
        {
            // BD_Customer's isDefault group field is taken, captioned with its name.
            Assert.Contains("FList.groupLink [{`id`:`FGroup`,`name`:`客户分组`,`parentId`:``,`hasChild`:true}]".Replace('`', '"'), Runner().Steps("open MOB_F8List F8GroupCrumbNav FormId=BD_Customer"));
            // No BD_Supplier group is marked default, so the first, FGroupA, is used and captioned
            // by its key, since it has no name.
            var log = Runner().Steps("open MOB_F8List F8GroupCrumbNav FormId=BD_Supplier");
            Assert.Contains("FList.groupLink [{`id`:`FGroupA`,`name`:`FGroupA`,`parentId`:``,`hasChild`:true}]".Replace('`', '"'), log);
        }

        [Fact]
        public void MobileFormGroupEditBrowsesSearchesAndAnswersTheGroup()
        {
            var runner = Runner();
            // The group field and form arrive as underscore-prefixed open parameters.
            var log = runner.Steps("open MOB_FormGroupEdit MobileFormGroupEdit _groupFieldKey=FGroup _groupFormId=BD_Customer");
            // Only top row 1 (华东) gets the right arrow.
            Assert.Contains("FGROUPENTITY.FFlowRightArrow.styleItems[1] {\"display\":\"-webkit-box\"}", log);
            Assert.Contains("value FName[0] = \"上海\"", runner.Steps("event EntityRowDoubleClick {`Key`: `FGroupEntity`, `Row`: 1}"));
            // Searching lists matching groups with their parent path, 华东 for 上海.
            Assert.Contains("value FFullPathName[0] = \"华东\"", runner.Steps("set FSearch 上海"));
            runner.Steps("event EntityRowClick {`Key`: `FGroupEntity`, `Row`: 1}");
            // navok returns the clicked group's Id, 2.
            Assert.Equal("2", Ids(Line(runner.Steps("event ButtonClick {`Key`: `navok`}"), "return ")));
            runner.Steps("open MOB_FormGroupEdit MobileFormGroupEdit _groupFieldKey=FGroup _groupFormId=BD_Customer");
            // On a fresh open, Clear answers Clear and closes.
            Assert.Equal(new[] { "return \"Clear\"", "close MOB_FormGroupEdit" }, runner.Steps("event ButtonClick {`Key`: `Clear`}"));
        }

        [Fact]
        public void MobileFormGroupEditListsTheTopLevelWhenTheSearchIsCleared()
        {
            var runner = Runner();
            runner.Steps("open MOB_FormGroupEdit MobileFormGroupEdit _groupFieldKey=FGroup _groupFormId=BD_Customer", "set FSearch 上海");
            // Clearing the search lists the top level again, with 华南 at index 1.
            Assert.Contains("value FName[1] = \"华南\"", runner.Steps("set FSearch null"));
        }

        [Fact]
        public void MobileFormGroupEditOnAnOldClientAnswersTheDoubleClickedRow()
        {
            // A MOB_Parameter row with IsNewClient false switches the form to its old-client
            // handling.
            var runner = Play.With(Data.Replace("'SAL_Order': [", "'MOB_Parameter': [ { 'Key': 'IsNewClient', 'Value': false } ], 'SAL_Order': [").Replace('\'', '"'));
            runner.Steps("open MOB_FormGroupEdit MobileFormGroupEdit _groupFieldKey=FGroup _groupFormId=BD_Customer", "event EntityRowClick {`Key`: `FGroupEntity`, `Row`: 2}");
            // On the old client, the double click itself returns the group, Id 2, with no navok.
            Assert.Equal("2", Ids(Line(runner.Steps("event EntityRowDoubleClick {`Key`: `FGroupEntity`, `Row`: 2}"), "return ")));
        }

        [Fact]
        public void MobileFormGroupSelectListsTheGroupTypesAndAnswersOne()
        {
            var runner = Runner();
            // Each form group is shown as its number followed by its name in brackets.
            Assert.Contains("value FName[1] = \"02(单据)\"", runner.Steps("open MOB_FormGroupSelect MobileFormGroupSelect"));
            // The double click returns the form group's string Id.
            Assert.Equal("FG2", Ids(Line(runner.Steps("event EntityRowDoubleClick {`Row`: 2}"), "return ")));
        }

        [Fact]
        public void UserOrgIsolationLimitsUsersToTheVisibleOrganisations()
        {
            // FOrgId lists 101 and 999, but only 101 reaches the subquery, so users 100 and 101
            // are listed.
            var log = Runner().Steps("open SEC_User UserOrgIsolation CustomFilter={`FOrgId`:`101,999`}");
            // Users are ordered by primary group name, then by user name.
            Assert.Contains("list SEC_User page 1: [100,101] where FUserId IN(select distinct fuserid from t_sec_userorg where forgid in(101)) order by FPRIMARYGROUP.FName ASC,FName ASC", log);
        }

        [Fact]
        public void UserOrgIsolationGivesASubAdministratorTheOrganisationsHeAdministers()
        {
            var runner = Runner();
            // User 102 administers organisation 102 in SEC_AdminOrg, so without a CustomFilter the
            // list is limited to that organisation.
            runner.Host.Context.UserId = 102;
            Assert.Contains("list SEC_User page 1: [102] where FUserId IN(select distinct fuserid from t_sec_userorg where forgid in(102)) order by FPRIMARYGROUP.FName ASC,FName ASC", runner.Steps("open SEC_User UserOrgIsolation"));
        }

        [Fact]
        public void MobileTradeGoodsListShowsOrganisation100Only()
        {
            // The list is fixed to organisation 100 although the context organisation is 101, so
            // customer 12 of organisation 200 is missing.
            Assert.Contains("list BD_Customer page 1: [11,13,14] where FUseOrgId in (100)", Runner().Steps("open BD_Customer MobileTradeGoodsList"));
        }

        [Fact]
        public void MobileUserCoreConsoleOffersMobileFormsOnlyForTheObjectType()
        {
            var runner = Runner();
            runner.Steps("open MOB_Parent MobileUserCoreConsole");
            // The object-type lookup offers the two mobile F8 forms and not BD_Customer itself.
            Assert.Contains("lookup BOS_ObjectType [MOB_F8Customer,MOB_F8Customer2]", runner.Steps("event BeforeF7Select {`FieldKey`: `FObjectTypeId`}"));
            // Other lookups stay unfiltered and list all four customers in store order.
            Assert.Contains("lookup BD_Customer [11,13,12,14]", runner.Steps("event BeforeF7Select {`FieldKey`: `FCustomer`}"));
        }

        [Fact]
        public void MobileCustF8ListEditSavesChangedRowsAndDeletedIds()
        {
            var runner = Runner();
            runner.Steps("open MOB_CustF8List MobileCustF8ListEdit");
            // Saving with nothing changed writes nothing and only reports success.
            Assert.Equal(new[] { "message: 保存成功！" }, runner.Steps("event BarItemClick {`BarItemKey`: `FSave`}"));
            // Making row 1 the default clears row 0's flag, which keeps one default per object
            // type.
            Assert.Contains("value FIsDefault[0] = false", runner.Steps("set FIsDefault true 1"));
            // Row 0 is mapping M1.
            runner.Steps("event DeleteEntryRow {`Key`: `FEntity`, `Row`: 0}");
            // The save writes only the changed row, M2, and deletes M1 by its Id.
            Assert.Equal(new[] { "saved mappings [M2] deleted [M1]", "message: 保存成功！" }, runner.Steps("event BarItemClick {`BarItemKey`: `FSave`}"));
            // The system row M0 stays in the store untouched.
            Assert.Equal(new[] { "M0", "M2" }, runner.Host.Store.Rows("MOB_CustF8List").Select(r => (string)r["FID"]).OrderBy(i => i));
        }

        [Fact]
        public void MobileCustF8ListEditRefusesRepeatedMappingsMissingDefaultsAndSystemRows()
        {
            var runner = Runner();
            runner.Steps("open MOB_CustF8List MobileCustF8ListEdit");
            // Giving row 1 the same mobile type that row 0 already maps to the same object is
            // refused as a duplicate pair.
            Assert.Contains("error: 违反映射关系唯一性要求：BD_Customer>MOB_F8Customer。", runner.Steps("set FMobileObjectTypeId {`Id`: `MOB_F8Customer`, `FNumber`: `MOB_F8Customer`} 1"));
            // Unchecking the only default is cancelled.
            Assert.Equal(new[] { "edit cancelled FIsDefault" }, runner.Steps("set FIsDefault false 0"));
            // Row 1 gets back a distinct type, and a new row 2 maps BD_Supplier without a default.
            runner.Steps("set FMobileObjectTypeId {`Id`: `MOB_F8Customer2`, `FNumber`: `MOB_F8Customer2`} 1", "event CreateNewEntryRow {`Key`: `FEntity`}",
                "set FObjectTypeId {`Id`: `BD_Supplier`, `FNumber`: `BD_Supplier`} 2", "set FMobileObjectTypeId {`Id`: `MOB_F8Customer`, `FNumber`: `MOB_F8Customer`} 2");
            // The save is refused, naming each object type that has no default row.
            Assert.Equal(new[] { "error: 未设置默认项的基础资料包括：BD_Supplier。" }, runner.Steps("event BarItemClick {`BarItemKey`: `FSave`}"));
            // Flagging row 0 as a system row makes it impossible to delete.
            runner.Steps("set FIsSys `1` 0");
            Assert.Equal(new[] { "error: 无法删除系统数据！", "cancelled DeleteEntryRow" }, runner.Steps("event DeleteEntryRow {`Key`: `FEntity`, `Row`: 0}"));
        }
    }
}
