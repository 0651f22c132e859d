/*
 * Exercises the mobile console, metro, about and organisation forms over one fixture that holds a
 * login context, published function groups and details, object permissions, common functions,
 * object types and organisations. Each test opens a form, then raises events on the same runner,
 * such as row double-clicks, metro item clicks or button clicks. The tests check the items sent to
 * list controls and the showform lines with the show-parameter type each one chose. They also
 * check what the plug-ins write back to the store rows or the context.
 */
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Groups with FIsPad "1" feed only the Pad console. D2 and D4 need permission items 101
        /// and 102, and AllowObjectPermission grants only MOB_PO, with InvName "101 " carrying a
        /// trailing space. D5 has FStatus false. Detail FType and common-function ShowType take the
        /// values "1", "2" or a "wv" prefix, and the tests below pair them with different show
        /// parameters. Template and non-mobile object types sit beside the mobile ones so the list
        /// test can show they are filtered out.
        /// </summary>
        private const string Data = @"{
          'context': { 'userId': 100, 'dataCenterName': 'DC1', 'locale': 'zh-CN', 'orgId': 1, 'orgName': 'HQ', 'displayVersion': '8.2.0' },
          'store': {
            'MOB_PublishFuncGroup': [
              { 'Id': 'G1', 'Number': 'G1', 'Name': { '2052': '销售' }, 'IsDefault': true, 'Seq': 2, 'FIsPad': '0' },
              { 'Id': 'G2', 'Number': 'G2', 'Name': { '2052': '采购' }, 'IsDefault': false, 'Seq': 1, 'FIsPad': '0' },
              { 'Id': 'G3', 'Number': 'G3', 'Name': { '2052': '空组' }, 'IsDefault': false, 'Seq': 3, 'FIsPad': '0' },
              { 'Id': 'P1', 'Number': 'P1', 'Name': { '2052': 'Pad' }, 'IsDefault': false, 'Seq': 1, 'FIsPad': '1' } ],
            'MOB_PublishFuncDetail': [
              { 'Id': 'D1', 'FNumber': 'D1', 'FName': { '2052': '销售订单' }, 'FObjectId_Id': 'MOB_SO', 'FPermissionItemId_Id': '', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G1', 'FAppIcon': '' },
              { 'Id': 'D2', 'FNumber': 'D2', 'FName': { '2052': '采购列表' }, 'FObjectId_Id': 'MOB_PO', 'FPermissionItemId_Id': '101', 'FType': '2', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G2', 'FAppIcon': '' },
              { 'Id': 'D3', 'FNumber': 'D3', 'FName': { '2052': '网页' }, 'FObjectId_Id': 'MOB_WV', 'FPermissionItemId_Id': '', 'FType': 'wv1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G2', 'FAppIcon': '' },
              { 'Id': 'D4', 'FNumber': 'D4', 'FName': { '2052': '无权' }, 'FObjectId_Id': 'MOB_NO', 'FPermissionItemId_Id': '102', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G3', 'FAppIcon': '' },
              { 'Id': 'D5', 'FNumber': 'D5', 'FName': { '2052': '停用' }, 'FObjectId_Id': 'MOB_OFF', 'FPermissionItemId_Id': '', 'FType': '1', 'FStatus': false, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G1', 'FAppIcon': '' },
              { 'Id': 'D6', 'FNumber': 'D6', 'FName': { '2052': 'Pad单' }, 'FObjectId_Id': 'MOB_PAD', 'FPermissionItemId_Id': '', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'P1', 'FAppIcon': '' } ],
            'AllowObjectPermission': [ { 'Id': 'MOB_PO', 'InvName': '101 ', 'IsPad': false } ],
            'MOB_UserCommonFunction': [
              { 'FunctionId': 'F1', 'FunctionName': '订单', 'AppIcon': 'i1', 'FormId': 'MOB_SO', 'ShowType': '1', 'IsAdd': true, 'IsSysPreSet': false, 'IsPad': false },
              { 'FunctionId': 'F2', 'FunctionName': '列表', 'AppIcon': 'i2', 'FormId': 'MOB_PO', 'ShowType': '2', 'IsAdd': false, 'IsSysPreSet': true, 'IsPad': false },
              { 'FunctionId': 'F3', 'FunctionName': '网页', 'AppIcon': 'i3', 'FormId': 'MOB_WV', 'ShowType': 'wv2', 'IsAdd': false, 'IsSysPreSet': false, 'IsPad': false },
              { 'FunctionId': 'F4', 'FunctionName': 'Pad单', 'AppIcon': 'i4', 'FormId': 'MOB_PAD', 'ShowType': '1', 'IsAdd': true, 'IsSysPreSet': false, 'IsPad': true } ],
            'BOS_ObjectType': [
              { 'FId': 'MOB_SO', 'FName': '订单', 'FModelTypeId': 1400, 'FModelTypeSubId': '1400', 'FDevType': 0, 'fistemplate': 0 },
              { 'FId': 'MOB_PO', 'FName': '列表', 'FModelTypeId': 1400, 'FModelTypeSubId': '1401', 'FDevType': 0, 'fistemplate': 0 },
              { 'FId': 'MOB_TPL', 'FName': '模板', 'FModelTypeId': 1400, 'FModelTypeSubId': '1400', 'FDevType': 0, 'fistemplate': 1 },
              { 'FId': 'BD_X', 'FName': '客户', 'FModelTypeId': 100, 'FModelTypeSubId': '100', 'FDevType': 0, 'fistemplate': 0 } ],
            'ORG_Organization': [
              { 'Id': 2, 'Number': '200', 'Name': '分公司', 'AcctOrgType': '2', 'OrgFunctions': '1,2' },
              { 'Id': 1, 'Number': '100', 'Name': 'HQ', 'AcctOrgType': '1', 'OrgFunctions': '1' } ],
            'YZJ_PersonImg': [ { 'UserId': 100, 'ImageKey': 'img100' } ],
            't_wf_pibimap': [ { 'FPROCINSTID': 'PI9' } ]
          },
          'forms': { 'MOB_UserForm': { 'caption': '我的首页' } },
          'plugins': { 'MOB_AddFunction': 'AddFunctionEdit', 'MOB_AddPadFunction': 'AddPadFunctionEdit' }
        }";

        /// <summary>
        /// The extra text is spliced in raw right after the store's opening brace, so it must end
        /// with a comma to keep the JSON valid.
        /// </summary>
        private static Example.Runner Runner(string extra = null) => Play.With((extra == null ? Data : Data.Replace("'store': {", "'store': {" + extra)).Replace('\'', '"'));

        /// <summary>
        /// Takes the newest items line for the control, so a later refresh within the same steps is
        /// what gets compared.
        /// </summary>
        private static string Items(System.Collections.Generic.List<string> log, string key) => log.Last(l => l.StartsWith(key + ".items"));

        [Fact]
        public void CoreConsoleListsGroupsWithPermittedDetailsAndOpensThem()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_CoreConsole CoreConsoleEdit");
            // Groups follow Seq, so G2 (Seq 1) comes before G1 (Seq 2). G3 is missing because its
            // only detail, D4, has no granted permission. D5 is missing as disabled. Details are
            // indented four spaces under their group, between the common-functions row and the
            // settings row.
            Assert.Equal("FListViewMain.items [{`id`:`group_common`,`text`:`常用功能`,`icon`:null},{`id`:`group_G2`,`text`:`采购`,`icon`:``},{`id`:`D3`,`text`:`    网页`,`icon`:``},{`id`:`D2`,`text`:`    采购列表`,`icon`:``},{`id`:`group_G1`,`text`:`销售`,`icon`:``},{`id`:`D1`,`text`:`    销售订单`,`icon`:``},{`id`:`group_more`,`text`:`设置`,`icon`:null}]".Replace('`', '"'), Items(log, "FListViewMain"));
            // Rows are addressed by list position. Row 2 is the wv-type D3 and opens with
            // ListShowParameter, row 3 is the type-2 D2, row 5 is the type-1 D1, row 0 opens the
            // metro console, row 6 asks the client for more settings, and the group header row 1
            // opens nothing.
            Assert.Contains("showform MOB_WV (ListShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 2}"));
            Assert.Contains("showform MOB_PO (MobileListShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 3}"));
            Assert.Contains("showform MOB_SO (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 5}"));
            Assert.Contains("showform MOB_CoreMetroConsole (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 0}"));
            Assert.Contains("action ShowMCloudMoreSetting \"\"", runner.Steps("event EntityRowDoubleClick {`Row`: 6}"));
            Assert.DoesNotContain(runner.Steps("event EntityRowDoubleClick {`Row`: 1}"), l => l.StartsWith("showform"));
        }

        [Fact]
        public void CoreConsoleShowsAndOpensTheUsersChosenForm()
        {
            // A MOB_UserCoreConsole row for user 100 puts the chosen form's caption on the first
            // row, and row 0 then opens that form instead of the metro console.
            var runner = Runner("'MOB_UserCoreConsole': [ { 'UserId': 100, 'FormId': 'MOB_UserForm' } ],");
            Assert.StartsWith("FListViewMain.items [{\"id\":\"group_common\",\"text\":\"我的首页\"", Items(runner.Steps("open MOB_CoreConsole CoreConsoleEdit"), "FListViewMain"));
            Assert.Contains("showform MOB_UserForm (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 0}"));
        }

        [Fact]
        public void TestCoreConsoleButtonsRunTheirActions()
        {
            var runner = Runner();
            runner.Steps("open MOB_Test TestCoreConsoleEdit");
            // Each click returns one client command. Location and scan results come back as their
            // own events and are written into FText and FCode. The POI search sends the last
            // located coordinates, so it has to follow the located event.
            Assert.Contains("workflowpath PI9 审批路线测试", runner.Steps("event AfterButtonClick {`Key`: `FShowWorkflowPath`}"));
            Assert.Contains("locate lbs true", runner.Steps("event AfterButtonClick {`Key`: `FLocate`}"));
            Assert.Contains("value FText = \"22.5,113.9\"", runner.Steps("event AfterMobileClientLocated {`Latitude`: 22.5, `Longitude`: 113.9}"));
            Assert.Contains("showform Test_MOB_Map (MobileShowParameter) {\"MapAction\":\"PoiSearch\",\"latitude\":\"22.5\",\"longitude\":\"113.9\"}", runner.Steps("event AfterButtonClick {`Key`: `FPoiSearch`}"));
            Assert.Contains("codescan", runner.Steps("event AfterButtonClick {`Key`: `FCodeScan`}"));
            Assert.Contains("value FCode = \"ABC-1\"", runner.Steps("event AfterCodeScan `ABC-1`"));
            Assert.Contains("selectpic FImgPhoto both", runner.Steps("event AfterButtonClick {`Key`: `FPhoto`}"));
            Assert.Contains("showform MOB_F8List (MobileListShowParameter) {\"FormId\":\"BD_Currency\"}", runner.Steps("event AfterButtonClick {`Key`: `FF8List`}"));
        }

        [Fact]
        public void PadConsoleListsPadGroupsAndOpensThePadMetro()
        {
            var runner = Runner();
            // Only FIsPad "1" groups appear, here P1 with D6, and the first row opens the Pad
            // metro console.
            Assert.Equal("FListViewMain.items [{`id`:`group_common`,`text`:`常用功能`,`icon`:null},{`id`:`group_P1`,`text`:`Pad`,`icon`:``},{`id`:`D6`,`text`:`    Pad单`,`icon`:``},{`id`:`group_more`,`text`:`设置`,`icon`:null}]".Replace('`', '"'), Items(runner.Steps("open MOB_CorePadConsole CorePadConsoleEdit"), "FListViewMain"));
            Assert.Contains("showform MOB_CorePadMetroConsole (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 0}"));
        }

        [Fact]
        public void MetroConsoleShowsAddedOrPresetTilesAndOpensThem()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_CoreMetroConsole CoreMetroConsoleEdit");
            // The tiles are the non-Pad common functions that are added or preset: F1 because it
            // is added, F2 because it is preset. F3, which is neither, and F4, which is Pad, are
            // left out.
            Assert.Equal("FMetroView.items [{`id`:`F1`,`text`:`订单`,`icon`:`i1`,`formid`:`MOB_SO`,`issys`:false},{`id`:`F2`,`text`:`列表`,`icon`:`i2`,`formid`:`MOB_PO`,`issys`:true}]".Replace('`', '"'), Items(log, "FMetroView"));
            Assert.Contains("showform MOB_SO (MobileShowParameter)", runner.Steps("event MetroViewItemClick {`ItemId`: `F1`}"));
            Assert.Contains("showform MOB_PO (MobileListShowParameter)", runner.Steps("event MetroViewItemClick {`ItemId`: `F2`}"));
            // Deleting F1 clears IsAdd on its stored row, which is row 0, after which a click on
            // F1 opens nothing.
            runner.Steps("event MetroViewItemDelete {`ItemId`: `F1`}");
            Assert.False((bool)runner.Host.Store.Rows("MOB_UserCommonFunction")[0]["IsAdd"]);
            Assert.DoesNotContain(runner.Steps("event MetroViewItemClick {`ItemId`: `F1`}"), l => l.StartsWith("showform"));
        }

        [Fact]
        public void MetroConsoleRefreshesOnlyWhenTheAddPageAnswers()
        {
            // Renaming the plugins key drops the plug-in mapping for the add pages, so the test
            // answers from the add page itself with return steps.
            var runner = Play.With(Data.Replace("'plugins'", "'none'").Replace('\'', '"'));
            runner.Steps("open MOB_CoreMetroConsole CoreMetroConsoleEdit");
            // The lower-case item id still opens the add page.
            Assert.Contains("showform MOB_AddFunction (MobileShowParameter)", runner.Steps("event MetroViewItemClick {`ItemId`: `+addfunction`}"));
            // Returning without a value refreshes nothing; only the return with "OK" refreshes the
            // metro console.
            Assert.DoesNotContain(runner.Steps("return"), l => l.StartsWith("refresh"));
            runner.Steps("event MetroViewItemClick {`ItemId`: `+AddFunction`}");
            Assert.Contains("refresh MOB_CoreMetroConsole", runner.Steps("return `OK`"));
        }

        [Fact]
        public void AddFunctionSavesTicksAndTheConsoleShowsThem()
        {
            var runner = Runner();
            runner.Steps("open MOB_CoreMetroConsole CoreMetroConsoleEdit", "event MetroViewItemClick {`ItemId`: `+AddFunction`}");
            // On the add page, row 2 is ticked and row 0 unticked, and then the OK menu item
            // confirms.
            var log = runner.Steps("event ListEditViewClick {`Row`: 2, `Value`: true}", "event ListEditViewClick {`Row`: 0, `Value`: false}", "event ButtonClick {`Key`: `FOK`, `MenuKey`: `navok`}");
            // The save reports only F3. The page then returns "OK" and closes, and the console
            // refreshes to show preset F2 and newly added F3 while F1 is gone.
            Assert.Equal(new[] { "saved common functions F3", "return \"OK\"", "close MOB_AddFunction", "refresh MOB_CoreMetroConsole" }, log.Take(4));
            Assert.Equal("FMetroView.items [{`id`:`F2`,`text`:`列表`,`icon`:`i2`,`formid`:`MOB_PO`,`issys`:true},{`id`:`F3`,`text`:`网页`,`icon`:`i3`,`formid`:`MOB_WV`,`issys`:false}]".Replace('`', '"'), Items(log, "FMetroView"));
            // F3's wv show type opens here with DynamicFormShowParameter, whereas the wv detail in
            // the core console used ListShowParameter.
            Assert.Contains("showform MOB_WV (DynamicFormShowParameter)", runner.Steps("event MetroViewItemClick {`ItemId`: `F3`}"));
        }

        [Fact]
        public void PadMetroAndPadAddFunctionWorkOnPadFunctions()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_CorePadMetroConsole CorePadMetroEdit", "event MetroViewItemClick {`ItemId`: `+AddFunction`}");
            // The Pad metro shows only the Pad function F4. Its add page lists F4 with isadd as
            // the string "1", and unticking it and confirming leaves the metro empty.
            Assert.Equal("FMetroView.items [{`id`:`F4`,`text`:`Pad单`,`icon`:`i4`,`formid`:`MOB_PAD`,`issys`:false}]".Replace('`', '"'), Items(log, "FMetroView"));
            Assert.Contains("showform MOB_AddPadFunction (MobileShowParameter)", log);
            Assert.Equal("FListEditView.items [{`id`:`F4`,`text`:`Pad单`,`icon`:`i4`,`isadd`:`1`}]".Replace('`', '"'), Items(log, "FListEditView"));
            log = runner.Steps("event ListEditViewClick {`Row`: 0, `Value`: false}", "event ButtonClick {`Key`: `FOK`, `MenuKey`: `navok`}");
            Assert.Equal("FMetroView.items []", Items(log, "FMetroView"));
        }

        [Fact]
        public void ListItemConsoleListsMobileFormsAndOpensThem()
        {
            var runner = Runner();
            // Only non-template object types of model type 1400 are listed, so MOB_TPL and BD_X
            // are absent. MOB_PO, with sub type 1401, opens as a list.
            Assert.Equal("FListViewMain.items [{`id`:`MOB_SO`,`text`:`订单`,`icon`:``},{`id`:`MOB_PO`,`text`:`列表`,`icon`:``}]".Replace('`', '"'), Items(runner.Steps("open MOB_Console MobileConsole_ListItemEdit"), "FListViewMain"));
            Assert.Contains("showform MOB_SO (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 0}"));
            Assert.Contains("showform MOB_PO (MobileListShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 1}"));
            // The tbSale bar item opens the sales console and cancels the default handling of the
            // bar click.
            var log = runner.Steps("event BarItemClick {`BarItemKey`: `tbSale`}");
            Assert.Equal(new[] { "showform Sal_MobileConsole (MobileShowParameter)", "cancelled BarItemClick" }, log);
        }

        [Fact]
        public void AboutShowsTheUserAndSwitchesTheOrganisation()
        {
            var runner = Runner();
            // Host, data center and version come from the context, and the photo key from the
            // YZJ_PersonImg row for user 100.
            var log = runner.Steps("open MOB_About MOBAboutEdit");
            Assert.Contains("value FHost = \"localhost\"", log);
            Assert.Contains("value FDataCenter = \"DC1\"", log);
            Assert.Contains("value FVersion = \"8.2.0\"", log);
            Assert.Contains("FUserImg.imageKey \"img100\"", log);
            // Raise hands back the event args, so the filter the plug-in set can be read: org ids
            // in store order, 2 before 1.
            var f7 = (BeforeF7SelectEventArgs)runner.Host.Raise("BeforeF7Select", Newtonsoft.Json.Linq.JObject.Parse("{\"FieldKey\":\"FCurrOrg\"}"));
            Assert.Equal("FOrgID in (2,1)", f7.ListFilterParameter.Filter);
            // A selection with no rows is cancelled.
            Assert.Contains("cancelled AfterF7Select", runner.Steps("event AfterF7Select {`FieldKey`: `FCurrOrg`, `SelectRows`: []}"));
            // Setting FCurrOrg switches the context organisation, splits OrgFunctions "1,2" into
            // ids, and stores the id as the LoginOrgValue user parameter.
            runner.Steps("set FCurrOrg {`Id`: 2, `Name`: `分公司`, `OrgFunctions`: `1,2`, `AcctOrgType`: `2`}");
            Assert.Equal(2, runner.Host.Context.CurrentOrganizationInfo.ID);
            Assert.Equal(new long[] { 1, 2 }, runner.Host.Context.CurrentOrganizationInfo.FunctionIds);
            Assert.Equal("2", runner.Host.Store.Rows("UserParameter").Single(r => (string)r["Key"] == "LoginOrgValue")["Value"]);
            Assert.Contains("showform Mob_APMMonitor (MobileShowParameter)", runner.Steps("event ButtonClick {`Key`: `FImgAPM`}"));
        }

        [Fact]
        public void AboutShowsNoPhotoWhenTheServiceHasNone()
        {
            // Renaming the photo table leaves no image key, and then no FUserImg line is sent at
            // all.
            var runner = Play.With(Data.Replace("'YZJ_PersonImg'", "'None'").Replace('\'', '"'));
            Assert.DoesNotContain(runner.Steps("open MOB_About MOBAboutEdit"), l => l.StartsWith("FUserImg"));
        }

        [Fact]
        public void ChangeCurrentOrgListsByNumberAndSwitchesOnPick()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_ChangeCurrentOrg ChangeCurrentOrgEdit");
            // Organisations are listed by number, so HQ (number 100) comes first and is
            // preselected as the current org.
            Assert.Equal(new[] { "value FNumber[0] = \"100\"", "value FName[0] = \"HQ\"" }, log.Where(l => l.StartsWith("value")).Take(2));
            Assert.Contains("FMobileListViewEntity.selectrows [0]", log);
            // A double-click followed by FBACK switches to the organisation named 分公司. The FLIST
            // button with menu key 0 then switches back to org 1. Only one UserParameter row
            // exists afterwards, so the saved value is overwritten rather than appended.
            runner.Steps("event EntityRowDoubleClick {`Row`: 2}", "event AfterButtonClick {`Key`: `FBACK`}");
            Assert.Equal("分公司", runner.Host.Context.CurrentOrganizationInfo.Name);
            runner.Steps("event AfterButtonClick {`Key`: `FLIST`, `MenuKey`: `0`}");
            Assert.Equal(1, runner.Host.Context.CurrentOrganizationInfo.ID);
            Assert.Equal("1", runner.Host.Store.Rows("UserParameter").Single()["Value"]);
        }

        [Fact]
        public void LabelClickWritesTheLabel()
        {
            var runner = Runner();
            runner.Steps("open MOB_TestLabel TestLabelEdit");
            // Only FLable reacts, by setting its text and refreshing the view; a click on any
            // other label returns no lines.
            Assert.Equal(new[] { "value FLable = \"标签点击成功！\"", "updateview" }, runner.Steps("event LabelClick {`Key`: `FLable`}"));
            Assert.Empty(runner.Steps("event LabelClick {`Key`: `FOther`}"));
        }
    }
}
