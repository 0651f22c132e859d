using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class ConsoleTests
    {
        private const string Data = @"{
          'store': {
            'MOB_PublishFuncGroup': [
              { 'Id': 'G1', 'Number': 'G1', 'Name': { '2052': '销售' }, 'IsDefault': true, 'Seq': 2, 'FIsPad': '0' },
              { 'Id': 'G2', 'Number': 'G2', 'Name': { '2052': '采购' }, 'IsDefault': false, 'Seq': 1, 'FIsPad': '0' },
              { 'Id': 'P1', 'Number': 'P1', 'Name': { '2052': 'Pad' }, 'IsDefault': false, 'Seq': 1, 'FIsPad': '1' } ],
            'MOB_PublishFuncDetail': [
              { 'Id': 'D1', 'FNumber': 'D1', 'FName': { '2052': '销售订单' }, 'FObjectId_Id': 'MOB_SO', 'FPermissionItemId_Id': '', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G1', 'FAppIcon': '' },
              { 'Id': 'D2', 'FNumber': 'D2', 'FName': { '2052': '采购列表' }, 'FObjectId_Id': 'MOB_PO', 'FPermissionItemId_Id': '', 'FType': '2', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G2', 'FAppIcon': '' },
              { 'Id': 'D3', 'FNumber': 'D3', 'FName': { '2052': '网页' }, 'FObjectId_Id': 'MOB_WV', 'FPermissionItemId_Id': '', 'FType': 'wv1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G2', 'FAppIcon': '' },
              { 'Id': 'D4', 'FNumber': 'D4', 'FName': { '2052': '无权' }, 'FObjectId_Id': 'MOB_NO', 'FPermissionItemId_Id': '101', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'G1', 'FAppIcon': '' },
              { 'Id': 'D5', 'FNumber': 'D5', 'FName': { '2052': 'Pad单' }, 'FObjectId_Id': 'MOB_PAD', 'FPermissionItemId_Id': '', 'FType': '1', 'FStatus': true, 'FIsSysPreSet': false, 'FSeq': 1, 'FCustomParams': '', 'FFuncGroupID_Id': 'P1', 'FAppIcon': '' } ]
          }
        }";

        [Fact]
        public void CoreConsoleListsGroupsWithPermittedDetailsAndOpensThem()
        {
            var runner = Play.With(Data.Replace('\'', '"'));
            var log = runner.Steps("open MOB_CoreConsole CoreConsoleEdit");
            var items = log.Single(l => l.StartsWith("FListViewMain.items"));
            Assert.Equal("FListViewMain.items [{`id`:`group_common`,`text`:`常用功能`,`icon`:null},{`id`:`group_G2`,`text`:`采购`,`icon`:``},{`id`:`D3`,`text`:`    网页`,`icon`:``},{`id`:`D2`,`text`:`    采购列表`,`icon`:``},{`id`:`group_G1`,`text`:`销售`,`icon`:``},{`id`:`D1`,`text`:`    销售订单`,`icon`:``},{`id`:`group_more`,`text`:`设置`,`icon`:null}]".Replace('`', '"'), items);
            Assert.Contains("showform MOB_WV (ListShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 2}"));
            Assert.Contains("showform MOB_PO (MobileListShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 3}"));
            Assert.Contains("showform MOB_SO (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 5}"));
            Assert.Contains("showform MOB_CoreMetroConsole (MobileShowParameter)", runner.Steps("event EntityRowDoubleClick {`Row`: 0}"));
            Assert.Contains("action ShowMCloudMoreSetting \"\"", runner.Steps("event EntityRowDoubleClick {`Row`: 6}"));
        }
    }
}
