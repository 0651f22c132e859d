/*
 * Drives the mobile contact picker, its organisation chart and its selected-list form through the
 * runner from Play.With, and checks the log lines each step returns. A step is a scripted open,
 * event or set. The store gives four users with their posts and departments in one organisation,
 * plus frequent-contact records, and the current user is 100. Helpers pick the last client JS call
 * of a given method out of a step log and read the ids in its list. The frequent-contact rows are
 * read from the store again after each step, so assertions see what the plug-ins wrote or deleted.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.FormPlugIns.Business;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// Frequent-contact records: r1 and r2 are type 2 and were created by user 100, r3 has
        /// another type and r4 another creator. So only r1 and r2 count as the current user's
        /// frequent contacts of the type a pick under Approval is stored with.
        /// </summary>
        private const string Data = @"{
          `context`: { `userId`: 100 },
          `store`: {
            `SEC_User`: [
              { `Id`: 100, `UserAccount`: `zhang.wei`, `Name`: `张伟` }, { `Id`: 101, `UserAccount`: `zhang.min`, `Name`: `张敏` },
              { `Id`: 102, `UserAccount`: `li.na`, `Name`: `李娜` }, { `Id`: 103, `UserAccount`: `wang.fang`, `Name`: `王芳` } ],
            `SEC_UserPost`: [
              { `UserId`: 100, `OrgId`: 1, `DeptId`: 11, `DeptName`: `销售部`, `PostName`: `经理` },
              { `UserId`: 101, `OrgId`: 1, `DeptId`: 11, `DeptName`: `销售部`, `PostName`: `业务员` },
              { `UserId`: 101, `OrgId`: 1, `DeptId`: 12, `DeptName`: `华东组`, `PostName`: `组长` },
              { `UserId`: 102, `OrgId`: 1, `DeptId`: 13, `DeptName`: `财务部`, `PostName`: `会计` } ],
            `BD_Department`: [
              { `DeptId`: 11, `Name`: `销售部`, `OrgId`: 1, `ParentId`: 0 }, { `DeptId`: 12, `Name`: `华东组`, `OrgId`: 1, `ParentId`: 11 },
              { `DeptId`: 13, `Name`: `财务部`, `OrgId`: 1, `ParentId`: 0 } ],
            `ORG_Organization`: [ { `Id`: 1, `Number`: `100`, `Name`: `HQ` }, { `Id`: 2, `Number`: `200`, `Name`: `无部门` } ],
            `WF_UserSelectRecord`: [
              { `Id`: `r1`, `FUserId`: 102, `FSelectType`: `2`, `FSelectCount`: 3, `FCreatorId_Id`: 100 },
              { `Id`: `r2`, `FUserId`: 103, `FSelectType`: `2`, `FSelectCount`: 5, `FCreatorId_Id`: 100 },
              { `Id`: `r3`, `FUserId`: 101, `FSelectType`: `3`, `FSelectCount`: 9, `FCreatorId_Id`: 100 },
              { `Id`: `r4`, `FUserId`: 101, `FSelectType`: `2`, `FSelectCount`: 7, `FCreatorId_Id`: 999 } ]
          },
          `forms`: { `WF_UserSelectRecord`: { `table`: `T_WF_USERSELECTRECORD` } },
          `plugins`: {
            `MOB_SelectUserByOrgStructure`: `Kingdee.BOS.Mobile.FormPlugIns.Business.MobSelectUserByOrgStructureEdit`,
            `MOB_SelectedContact`: `Kingdee.BOS.Mobile.FormPlugIns.Business.MobSelectedContactEdit` }
        }";

        /// <summary>
        /// Opens the picker on top of the current form; tests append IsMultiSelect or IncludeSelf
        /// to change its mode.
        /// </summary>
        private const string Picker = "open MOB_SelectContact MobSelectContactEdit UserSelectType=Approval";

        /// <summary>
        /// The value is pasted in as raw JSON, so a string value must be passed with its own
        /// backticks, as the calls do; the default is the JSON literal null.
        /// </summary>
        private static string Request(string key, string value = "null") => "event AfterMobileClientRequest {`Key`: `" + key + "`, `Value`: " + value + "}";

        /// <summary>The data of the last call of a client JS method in the log.</summary>
        private static JObject Js(List<string> log, string method)
        {
            // Last takes the newest matching call, so a step that reloads more than once is judged
            // by its final list; it throws if the method was never called in this log.
            var line = log.Last(l => l.StartsWith("js MOB_SelectContactTpl." + method + " "));
            // The payload is taken as the JSON object that starts at the first brace after the
            // method name.
            return JObject.Parse(line.Substring(line.IndexOf('{')));
        }

        private static string[] Ids(JObject data) => data["list"].Select(u => (string)u["id"]).ToArray();

        private static List<DynamicObject> Records(Runner runner) => runner.Host.Store.Rows("WF_UserSelectRecord");

        /// <summary>
        /// Reference fields are stored under the key with an _Id suffix, as FCreatorId_Id in the
        /// data, so the suffixed key is read when the plain key gives null.
        /// </summary>
        private static string Text(DynamicObject row, string key) => System.Convert.ToString(row[key] ?? row[key + "_Id"]);

        [Fact]
        public void PickerSearchesAndASingleSelectPickAnswersTheParentAndIsRememberedAsFrequent()
        {
            var runner = Play.With(Data);
            var open = runner.Steps("open MOB_Approve -", Picker);
            // Users 103 and 102 come first with counts 5 and 3; r3 has another type and r4 another
            // creator, so user 101 is not listed.
            Assert.Equal(new[] { "103", "102" }, Ids(Js(open, "loadUsers")));
            var search = runner.Steps(Request("searchText", "`zhang`"));
            var found = Js(search, "loadUsers");
            // Both accounts start with zhang, while li.na and wang.fang do not.
            Assert.Equal(new[] { "100", "101" }, Ids(found));
            // User 101 has two post rows; their post names are joined with " , " and the
            // department shown is that of the second row.
            Assert.Equal("业务员 , 组长", (string)found["list"][1]["post"]);
            Assert.Equal("华东组", (string)found["list"][1]["deptName"]);
            var pick = runner.Steps(Request("selectUser", "`100`"));
            // A single-select pick answers the parent at once with the whole user and then closes
            // the picker.
            Assert.StartsWith("return {`selectedList`:[{`id`:`100`,`account`:`zhang.wei`,`name`:`张伟`,`post`:`经理`,`deptName`:`销售部`,".Replace('`', '"'), pick.Single(l => l.StartsWith("return")));
            Assert.Contains("close MOB_SelectContact", pick);
            // The new frequent record starts at count 1, with type 2 and the current user 100 as
            // creator.
            var record = Records(runner).Single(r => Text(r, "FUserId") == "100");
            Assert.Equal("1", Text(record, "FSelectCount"));
            Assert.Equal("2", Text(record, "FSelectType"));
            Assert.Equal("100", Text(record, "FCreatorId"));
            // Reopening lists 100 last, since its count of 1 is below 5 and 3.
            Assert.Equal(new[] { "103", "102", "100" }, Ids(Js(runner.Steps(Picker), "loadUsers")));
        }

        [Fact]
        public void APickOfAFrequentUserRaisesItsCountAndEmptyOrUnknownIdsAreIgnored()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_Approve -", Picker + " IsMultiSelect=true", Request("searchText", "``"));
            var ignored = runner.Steps(Request("selectUser", "``"), Request("selectUser", "`999`"));
            // An empty id and an id with no user both leave the selection count at 0.
            Assert.Equal("0", (string)Js(ignored, "changeSelectUser")["count"]);
            runner.Steps(Request("selectUser", "`102`"), "event ButtonClick {`Key`: `FOKBUTTON`}");
            // Confirming the pick of 102 raises r1 from 3 to 4 instead of adding a row, so the
            // store still holds four records.
            Assert.Equal("4", Text(Records(runner).Single(r => Text(r, "Id") == "r1"), "FSelectCount"));
            Assert.Equal(4, Records(runner).Count);
        }

        [Fact]
        public void ClearingTheHistoryOfOneTypeKeepsOtherTypesAndOtherUsers()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_Approve -", Picker);
            var tips = Js(runner.Steps(Request("showClearHistoryTips", "`Approval`")), "showLayer");
            // The clear menu offers the opened type and All.
            Assert.Equal(new[] { "Approval", "All" }, tips["menus"].Select(m => (string)m["key"]).ToArray());
            var clear = runner.Steps(Request("clearHistory", "`Approval`"));
            Assert.Contains("FSEARCHRESULTFLOWLAYOUT.visible false", clear);
            // Clearing Approval removes r1 and r2, hides the search results, and keeps r3, which
            // has another type, and r4, which was created by user 999.
            Assert.Equal(new[] { "r3", "r4" }, Records(runner).Select(r => Text(r, "Id")).ToArray());
            runner.Steps(Request("clearHistory", "`All`"));
            // All removes every record of the current user whatever its type, leaving only r4.
            Assert.Equal(new[] { "r4" }, Records(runner).Select(r => Text(r, "Id")).ToArray());
        }

        [Fact]
        public void OrganisationChartFromAPickerWithoutSelfBrowsesAndHandsThePicksBack()
        {
            var runner = Play.With(Data);
            // IncludeSelf=false keeps user 100 out of the chart's user lists.
            runner.Steps("open MOB_Approve -", Picker + " IsMultiSelect=true IncludeSelf=false", Request("showOrgStructure"));
            var orgs = Js(runner.Steps(Request("loadedPage")), "loadOrganizations");
            // Organisation 2 has no departments, so only organisation 1 is offered.
            Assert.Equal(new[] { "1" }, Ids(orgs));
            var depts = runner.Steps(Request("selectOrg", "{`orgId`: 1, `deptId`: 0}"));
            // Department id 0 asks for the top level: 11 and 13 have parent 0, while 12 sits under
            // 11.
            Assert.Equal(new[] { "11", "13" }, Ids(Js(depts, "loadOrganizations")));
            var users = runner.Steps(Request("selectOrg", "{`orgId`: 1, `deptId`: 11}"));
            // Users 100 and 101 have posts in department 11, and 100 is left out as the current
            // user.
            Assert.Equal(new[] { "101" }, Ids(Js(users, "loadUsers")));
            // The navigation path grows by the organisation and then the department.
            Assert.Equal(new[] { "全部", "HQ", "销售部" }, Js(users, "loadNav")["list"].Select(n => (string)n["name"]).ToArray());
            var back = runner.Steps("event AfterMobileClientRequest {`Key`: `changeOrgNav`, `Value`: {`index`: 1, `orgId`: 1, `deptId`: 0}}");
            // Going back to index 1 cuts the path after the organisation.
            Assert.Equal(new[] { "全部", "HQ" }, Js(back, "loadNav")["list"].Select(n => (string)n["name"]).ToArray());
            Assert.Equal(new[] { "102" }, Ids(Js(runner.Steps(Request("searchText", "`li`")), "loadUsers")));
            runner.Steps(Request("selectUser", "`102`"));
            // The pick of 102 survives moving to department 13 and is reported there as selected.
            Assert.NotNull(Js(runner.Steps(Request("selectOrg", "{`orgId`: 1, `deptId`: 13}")), "loadUsers")["selectedUser"]["102"]);
            var ok = runner.Steps("event ButtonClick {`Key`: `FOKBUTTON`}");
            // The chart answers first with its selection dictionary and closes, and the picker
            // then answers its own parent with the list.
            Assert.StartsWith("return {\"isSubmit\":true,\"selectedUserDict\":{\"102\":", ok[0]);
            Assert.Contains("close MOB_SelectUserByOrgStructure", ok);
            Assert.StartsWith("return {\"selectedList\":[{\"id\":\"102\"", ok.First(l => l.StartsWith("return {\"selectedList\"")));
        }

        [Fact]
        public void OrganisationChartInSingleSelectAnswersTheFirstPickAndLeavesOutExcludedUsers()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_Approve -");
            var parameter = new MobileShowParameter { FormId = "MOB_SelectUserByOrgStructure" };
            // ExcludeUsers keeps 101 out of every list; IncludeSelf is not set, so 100 stays.
            parameter.CustomComplexParams["ExcludeUsers"] = new List<string> { "101" };
            runner.Host.Open(parameter, null, runner.Host.Top);
            var users = runner.Steps(Request("loadedPage"), Request("selectOrg", "{`orgId`: 1, `deptId`: 11}"));
            Assert.Equal(new[] { "100" }, Ids(Js(users, "loadUsers")));
            var pick = runner.Steps(Request("selectUser", "`100`"));
            // Without IsMultiSelect, a single pick submits at once.
            Assert.StartsWith("return {\"isSubmit\":true,\"selectedUserDict\":{\"100\":", pick.First(l => l.StartsWith("return")));
            Assert.Contains("close MOB_SelectUserByOrgStructure", pick);
        }

        [Fact]
        public void SelectedListDeletesAUserAndCloseAsksThePickerToRefresh()
        {
            var runner = Play.With(Data);
            runner.Steps("open MOB_Approve -", Picker + " IsMultiSelect=true", Request("searchText", "`zhang`"), Request("selectUser", "`100`"), Request("selectUser", "`101`"));
            var shown = runner.Steps(Request("showSelectedUser"));
            // The label shows the count of selected users inside the span.
            Assert.Contains("FSELECTEDUSERLABLE.value \"已选<span>2</span>人\"", shown);
            Assert.Equal(new[] { "100", "101" }, Ids(Js(shown, "loadUsers")));
            // Deleting 100 drops the count from 2 to 1.
            Assert.Equal("1", (string)Js(runner.Steps(Request("deleteUser", "`100`")), "changeSelectUser")["count"]);
            var close = runner.Steps("event ButtonClick {`Key`: `FCLOSEBUTTON`}");
            // Closing the selected-list form asks the picker to refresh, and the picker hides its
            // search results.
            Assert.Equal("return {\"needRefresh\":true,\"isSelectedForm\":true}", close[0]);
            Assert.Contains("FSEARCHRESULTFLOWLAYOUT.visible false", close);
            var ok = runner.Steps("event ButtonClick {`Key`: `FOKBUTTON`}");
            // Only 101 is returned, since 100 was deleted.
            Assert.StartsWith("return {\"selectedList\":[{\"id\":\"101\"", ok.Single(l => l.StartsWith("return")));
        }

        [Fact]
        public void SelectedCountIsCappedAtNinetyNinePlus()
        {
            // With 99 entries the count goes through the given format.
            var selected = Enumerable.Range(1, 99).ToDictionary(i => i.ToString(), i => new JSONObject());
            var helper = new MobSelectContactHelper(null, selected);
            Assert.Equal("已选<span>99</span>人", helper.GetSelectedUserMsg("<span>{0}</span>"));
            // One more entry makes 100, which turns the text into the fixed 99+ form; the overload
            // without a format is used there.
            selected["100"] = new JSONObject();
            Assert.Equal("已选99+人", helper.GetSelectedUserMsg());
        }
    }
}
