/*
 * Tests the attachment forms of mobile bills (listing, deleting, downloading and uploading the
 * attachments of a bill or of an entry row) and the sample accessory forms, through the same step
 * runner as the other tests. Every test starts from the Data setup, optionally with extra store
 * tables spliced in by Runner, and checks the log, the BOS_Attachment and count rows left in the
 * store, and the files written under the runner's WebRoot. An upload takes two steps. First a
 * button or a save logs an uploadbatch for a control. Then an AfterMobileUpload event built by
 * Upload reports the uploaded files, and only after it do rows and counts change.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FormPlugIns.Tests
{
    public class AttachmentTests
    {
        // A mobile bill SO001 (T_SO 100001) with two header attachments: logo.png (bytes in the row, by user 100)
        // and plan.doc (on the file server, by user 200); the user may view, upload and delete.
        private const string Data = @"{
          'context': { 'userId': 100, 'dbId': 'a1' },
          'forms': {
            'MOB_SO': { 'bill': true, 'table': 'T_SO', 'pk': 'FID', 'fields': [ { 'key': 'FAttCount', 'type': 'AttachmentCount' },
              { 'key': 'FEntryID', 'entity': 'FEntity', 'property': 'Id' }, { 'key': 'FEntryAttCount', 'type': 'AttachmentCount', 'entity': 'FEntity' } ],
              'entities': [ { 'key': 'FEntity', 'table': 'T_SOENTRY', 'pk': 'FEntryID' }, { 'key': 'FMobEntity', 'source': 'FEntity' } ] }
          },
          'store': {
            'MOB_SO': [ { 'FID': 100001, 'FAttCount': 2 } ],
            'T_SOENTRY': [ { 'FEntryID': 7, 'FEntryAttCount': 0 } ],
            'BOS_Attachment': [
              { 'Id': 1, 'BillType': 'MOB_SO', 'InterID': '100001', 'EntryKey': ' ', 'EntryInterID': '-1', 'AttachmentName': 'logo.png', 'ExtName': '.png', 'AttachmentSize': 0.01, 'Attachment': { 'base64': 'UE5H' }, 'CreateMen_Id': 100, 'FileStorage': '0' },
              { 'Id': 2, 'BillType': 'MOB_SO', 'InterID': '100001', 'EntryKey': ' ', 'EntryInterID': '-1', 'AttachmentName': 'plan.doc', 'ExtName': '.doc', 'AttachmentSize': 20, 'CreateMen_Id': 200, 'FileStorage': '1', 'FileId': 'f1' },
              { 'Id': 3, 'BillType': 'Test_MOB_Accessory', 'InterID': 'D00001', 'AttachmentName': 'note.txt', 'ExtName': '.txt', 'Attachment': { 'base64': 'bm90ZQ==' }, 'FileStorage': '0' },
              { 'Id': 4, 'BillType': 'Test_MOB_Accessory', 'InterID': 'D00001', 'AttachmentName': 'plan.doc', 'ExtName': '.doc', 'FileStorage': '1', 'FileId': 'f1' },
              { 'Id': 5, 'BillType': 'Test_MOB_Accessory', 'InterID': 'D00001', 'AttachmentName': 'lost.doc', 'ExtName': '.doc', 'FileStorage': '1', 'FileId': 'f9' } ],
            'FileServerFile': [ { 'Id': 'f1', 'FileName': 'plan.doc', 'Data': { 'base64': 'cGxhbg==' } } ],
            'MOB_Parameter': [ { 'Key': 'IsCheckMobAttachmentPermission', 'Value': true } ],
            'FuncPermission': [
              { 'UserId': 100, 'PermissionItemId': 'fc118492fd6945bba5d6b9aad1532828' },
              { 'UserId': 100, 'PermissionItemId': '5f5c7f803026e2' },
              { 'UserId': 100, 'PermissionItemId': '545c2a34761373' } ],
            'BillGlobalParameter': [ { 'FormId': 'MOB_SO', 'IsSameAttachmentDeleterMaker': true } ]
          },
          'files': { 'FileUpLoadServices/UploadFiles/u1.jpg': 'a photo', 'FileUpLoadServices/UploadFiles/u2.pdf': 'a report' }
        }";

        /// <summary>
        /// Extra store tables are spliced in right after the store's opening brace, written with
        /// single quotes like Data, and all quotes are swapped afterwards; FileServer below is one
        /// such table.
        /// </summary>
        private static Example.Runner Runner(string extra = null) => Play.With((extra == null ? Data : Data.Replace("'store': {", "'store': {" + extra)).Replace('\'', '"'));

        /// <summary>
        /// Builds an AfterMobileUpload event for the control key with one entry per name. FileId is
        /// c plus the name and OldName is old- plus the name, and the saved rows take the OldName
        /// as AttachmentName. With no names the event reports zero files.
        /// </summary>
        private static string Upload(string key, params string[] names)
            => "event AfterMobileUpload {`Key`: `" + key + "`, `FileCount`: " + names.Length + ", `FileNameArray`: ["
                + string.Join(",", names.Select(n => "{`FileId`: `c" + n + "`, `FileName`: `" + n + "`, `OldName`: `old-" + n + "`, `IsSuccess`: true, `isNewFile`: true}")) + "]}";

        /// <summary>
        /// Opens the bill and gives it FID 100001 so the list finds its attachments, then opens the
        /// list; RowIndex=-1 matches the header rows stored with EntryInterID -1.
        /// </summary>
        private static Example.Runner OpenAttachments(Example.Runner runner, string parameters = "RowIndex=-1")
        {
            runner.Steps("open MOB_SO -", "set FID 100001", "open BOS_MOB_AttachmentList AttachmentListEdit " + parameters);
            return runner;
        }

        [Fact]
        public void AttachmentListShowsDeletesDownloadsAndSavesTheBillsAttachments()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_SO -", "set FID 100001", "open BOS_MOB_AttachmentList AttachmentListEdit RowIndex=-1");
            // Only the image logo.png goes into the image control's JSON. plan.doc becomes row 0
            // of the file list with its 20 KB size, and each control counts one file.
            Assert.Contains("FAttAddImageCtrl.value \"{\\\"FormId\\\":\\\"MOB_SO\\\",\\\"BillId\\\":\\\"100001\\\",\\\"Data\\\":[{\\\"FileID\\\":\\\"1\\\",\\\"Name\\\":\\\"logo.png\\\",\\\"Type\\\":\\\".png\\\",\\\"IsEdit\\\":true}]}\"", log);
            Assert.Contains("value FDTitle[0] = \"plan.doc\"", log);
            Assert.Contains("value FDValue[0] = \"20KB\"", log);
            // Row 1 of the file list carries a delete button and the word.png icon for the .doc
            // file.
            Assert.Contains(log, l => l.StartsWith("FEntityFilesList.format [{\"Key\":\"FDeleteFile\",\"Row\":1,\"Visible\":true,") && l.Contains("{\"Key\":\"FImg\",\"Row\":1,\"Visible\":true,\"ImageKey\":\"word.png\""));
            Assert.Contains("FLabImageNum.value \"已添加1个\"", log);
            Assert.Contains("FLabFileNum.value \"已添加1个\"", log);

            // plan.doc was created by user 200 and IsSameAttachmentDeleterMaker is set, so user
            // 100 may not delete it; logo.png, made by user 100, may be deleted.
            Assert.Contains("error: 删除失败，附件上传人与删除人不一致 (文件名：plan.doc)", runner.Steps("event MobileDeleteFile {`Key`: `FAttAddFileCtrl`, `FileNameArray`: [{`FileID`: `2`}]}"));
            runner.Steps("event MobileDeleteFile {`Key`: `FAttAddImageCtrl`, `FileNameArray`: [{`FileID`: `1`}]}");
            // Menu 0 on FImg downloads plan.doc from the file server. Its 20 KB size goes out as
            // attSize 20480, and the file is written under the web root as dbId, attachment Id and
            // name: a1_2_plan.doc.
            Assert.Contains("download ../xmobile/XMobileAttachmentHandler.ashx?method=getfile&attname=YTFfMl9wbGFuLmRvYw%3D%3D&attAliasName=plan.doc&attSize=20480&attExist=1",
                runner.Steps("event ButtonClick {`Key`: `FImg`, `MenuKey`: `0`}"));
            Assert.Equal("plan", File.ReadAllText(Path.Combine(runner.WebRoot, "FileUpLoadServices/UploadFiles/a1_2_plan.doc")));

            // Saving uploads in a set order: the image control first, then, once its upload event
            // has come, the file control; only after the second event does the save finish.
            Assert.Contains("uploadbatch FAttAddImageCtrl", runner.Steps("event ButtonClick {`Key`: `FSave`}"));
            Assert.Contains("uploadbatch FATTADDFILECTRL", runner.Steps(Upload("FAttAddImageCtrl", "u1.jpg")));
            log = runner.Steps(Upload("FAttAddFileCtrl", "u2.pdf"));
            Assert.Contains("message: 保存成功!", log);
            Assert.Contains("FLabFileNum.value \"已添加2个\"", log);
            var rows = runner.Host.Store.Rows("BOS_Attachment").Where(r => (string)r["BillType"] == "MOB_SO").ToList();
            // logo.png's deletion is carried out by the save, and the uploads are named by their
            // OldName.
            Assert.Equal(new[] { "plan.doc", "old-u1.jpg", "old-u2.pdf" }, rows.Select(r => (string)r["AttachmentName"]));
            // A header upload stores EntryKey as a single space, and sizes are kept in KB, so the
            // eight bytes of u2.pdf are stored as 0.01.
            Assert.Equal(" ", rows[2]["EntryKey"]);
            Assert.Equal(0.01, rows[2]["AttachmentSize"]);
            // The bill's FAttCount becomes the string 3, for plan.doc and the two uploads.
            Assert.Equal("3", runner.Host.Store.Rows("T_SO")[0]["FAttCount"]);
            // Returning OK hands that count back to the caller and closes the list.
            Assert.Equal(new[] { "return 3", "close BOS_MOB_AttachmentList" }, runner.Steps("return `OK`"));
        }

        [Fact]
        public void AttachmentListKeepsTheBytesInTheRowWithoutAFileServerAndReportsAMissingFile()
        {
            var runner = OpenAttachments(Runner());
            // No FileServerSetting table is given here, so the upload's bytes are kept in the
            // attachment row.
            runner.Steps("event MobileDeleteFile {`Key`: `FAttAddImageCtrl`, `FileNameArray`: [{`FileID`: `1`}]}", "event ButtonClick {`Key`: `FSave`}");
            // An image upload is resized and gets a thumbnail id.
            Assert.Contains("resizepicture u1.jpg", runner.Steps(Upload("FAttAddImageCtrl", "u1.jpg")));
            var saved = runner.Host.Store.Rows("BOS_Attachment").Last();
            Assert.Equal("a photo", System.Text.Encoding.UTF8.GetString((byte[])saved["Attachment"]));
            Assert.NotNull(saved["ThumbnailId"]);
            // gone.pdf has no file under the web root, so its upload fails, the message names its
            // OldName, and the save does not finish.
            var log = runner.Steps(Upload("FAttAddFileCtrl", "gone.pdf"));
            Assert.Contains("error: 上传附件：old-gone.pdf 失败, 。", log);
            Assert.DoesNotContain("message: 保存成功!", log);
            // The unfinished save leaves logo.png's row in place, so the stored rows are logo.png,
            // plan.doc and u1.jpg, and the count reads 3.
            Assert.NotNull(runner.Host.Store.Find("BOS_Attachment", 1));
            Assert.Equal("3", runner.Host.Store.Rows("T_SO")[0]["FAttCount"]);
        }

        [Fact]
        public void AttachmentListFollowsTheUsersPermissions()
        {
            var runner = Runner();
            // With no function permissions, the list hides the file rows, the add-image trigger
            // and the save button, and counts no files although plan.doc is stored.
            runner.Host.Store.Rows("FuncPermission").Clear();
            var log = OpenAttachments(runner).Log;
            Assert.DoesNotContain(log, l => l.StartsWith("value FDTitle"));
            Assert.Contains("FIMGADDIMAGECTRLTRIGGER.visible false", log);
            Assert.Contains("FTabMenuField.bottomMenuStyle {\"FSave\":\"color:#ffffff;display:none;\"}", log);
            Assert.Contains("FLabFileNum.value \"已添加0个\"", log);
        }

        [Fact]
        public void AttachmentListOfAnEntryRowStoresItsRowAndCountsOnTheEntryTable()
        {
            var runner = Runner();
            // FEntryID 7 is set on entry row 0, the row the list is opened for.
            runner.Steps("open MOB_SO -", "set FID 100001", "set FEntryID 7 0");
            // EntryKey names the mobile entity FMobEntity, whose source is FEntity; the entry has
            // no attachments yet.
            var log = runner.Steps("open BOS_MOB_AttachmentList AttachmentListEdit RowIndex=0 EntryKey=FMobEntity");
            Assert.DoesNotContain(log, l => l.StartsWith("value FDTitle"));
            // The image control reports no files, then one file is uploaded through the file
            // control.
            runner.Steps("event ButtonClick {`Key`: `FSave`}", Upload("FAttAddImageCtrl"), Upload("FAttAddFileCtrl", "u2.pdf"));
            var saved = runner.Host.Store.Rows("BOS_Attachment").Last();
            // The row stores the source entity FEntity and the entry id as a string, and the count
            // is kept on T_SOENTRY's FEntryAttCount.
            Assert.Equal("FEntity", saved["EntryKey"]);
            Assert.Equal("7", saved["EntryInterID"]);
            Assert.Equal("1", runner.Host.Store.Rows("T_SOENTRY")[0]["FEntryAttCount"]);
        }
    

        /// <summary>
        /// A store table with StorageType 1, spliced in by Runner to turn the file server on;
        /// without it the file-server upload is refused.
        /// </summary>
        private const string FileServer = "'FileServerSetting': [ { 'StorageType': 1 } ],";

        /// <summary>
        /// Takes the latest value line for a key, since a key may be set several times in one log;
        /// Last throws if there is none.
        /// </summary>
        private static string Value(System.Collections.Generic.List<string> log, string key) => log.Last(l => l.StartsWith("value " + key + " = "));

        [Fact]
        public void TestAccessoryUploadStoresEachFileInItsRowOrOnTheFileServerInChunks()
        {
            var runner = Runner(FileServer);
            // big.bin is one byte over 3 MB: 3 × 1024 × 1024 + 1 = 3145729 bytes.
            File.WriteAllBytes(Path.Combine(runner.WebRoot, "FileUpLoadServices/UploadFiles/big.bin"), new byte[3 * 1024 * 1024 + 1]);
            runner.Steps("open Test_MOB_Accessory TestAccessoryUpload");
            Assert.Contains("uploadbatch FFileUpdate", runner.Steps("event ButtonClick {`Key`: `FSubmit2DB`}"));
            // The logged value is JSON-escaped; escaped carriage returns are removed so the check
            // holds whatever the newline is.
            Assert.Equal("value FLog = \"\\nu2.pdf,上传成功\\n\"", Value(runner.Steps(Upload("FFileUpdate", "u2.pdf")), "FLog").Replace("\\r", ""));
            var row = runner.Host.Store.Rows("BOS_Attachment").Last();
            Assert.Equal("a report", System.Text.Encoding.UTF8.GetString((byte[])row["Attachment"]));
            Assert.Equal("0", row["FileStorage"]);
            Assert.Equal("D00001", row["InterID"]);

            runner.Steps("event ButtonClick {`Key`: `FSubmit2FileServer`}");
            var log = runner.Steps(Upload("FFileUpdate", "big.bin"));
            // The file goes to the file server in 3145728-byte chunks: one full chunk, then the
            // single last byte flagged last, and all 3145729 bytes reach the stored file.
            Assert.Equal(new[] { "fileserver upload big.bin 3145728", "fileserver upload big.bin 1 last" }, log.Where(l => l.StartsWith("fileserver")));
            row = runner.Host.Store.Rows("BOS_Attachment").Last();
            Assert.Equal("1", row["FileStorage"]);
            Assert.Equal(3145729, ((byte[])runner.Host.Store.Find("FileServerFile", row["FileId"])["Data"]).Length);
        }

        [Fact]
        public void TestAccessoryUploadNeedsAFileServer()
        {
            var runner = Runner();
            runner.Steps("open Test_MOB_Accessory TestAccessoryUpload");
            // Without a file server the button only reports that the file server is not enabled.
            Assert.Equal(new[] { "message: 未启用文件服务器，无法实现上传。" }, runner.Steps("event ButtonClick {`Key`: `FSubmit2FileServer`}"));
        }

        [Fact]
        public void TestAccessoryDownloadFetchesTheBillsAttachmentsAndNamesTheFailures()
        {
            var runner = Runner(FileServer);
            runner.Steps("open Test_MOB_Accessory TestAccessoryDownload");
            // The download writes the stored files under the web root (plan.doc as a1_4_plan.doc,
            // for attachment Id 4). The log names lost.doc, whose file f9 is absent, as failed
            // ahead of the files that succeeded.
            var log = runner.Steps("event ButtonClick {`Key`: `FDownload`}");
            Assert.Contains("FAccessoryField = \"{\\\"FormId\\\":\\\"Test_MOB_Accessory\\\",\\\"BillId\\\":\\\"Test001\\\",\\\"Data\\\":[{\\\"Name\\\":\\\"note.txt\\\",\\\"Type\\\":\\\".txt\\\"", Value(log, "FAccessoryField"));
            Assert.Equal("value FLog = \"未能下载附件：lost.doc\\n\\nnote.txt,plan.doc,下载成功。\\n\"", Value(log, "FLog").Replace("\\r", ""));
            Assert.Equal("plan", File.ReadAllText(Path.Combine(runner.WebRoot, "FileUpLoadServices/UploadFiles/a1_4_plan.doc")));
        }

        [Fact]
        public void TestAccessoryEditShowsItsFilesAndTheBatchUpload()
        {
            var runner = Runner();
            // The edit form opens with a fixed logo.jpg whose Type has no dot, unlike the uploaded
            // files.
            Assert.Contains("value FImage = \"{\\\"FormId\\\":\\\"Test_MOB_Accessory\\\",\\\"BillId\\\":\\\"Test001\\\",\\\"Data\\\":[{\\\"Name\\\":\\\"logo.jpg\\\",\\\"Type\\\":\\\"jpg\\\",\\\"IsEdit\\\":false}]}\"", runner.Steps("open Test_MOB_Accessory TestAccessoryEdit"));
            Assert.Contains("uploadbatch FFileUpload", runner.Steps("event AfterButtonClick {`Key`: `FButton`}"));
            // Two uploads are listed by OldName in FText and by name in FFile.
            var log = runner.Steps(Upload("FFileUpload", "a.doc", "b.doc"));
            Assert.Equal("value FText = \"old-a.doc,old-b.doc,上传成功\"", Value(log, "FText"));
            Assert.Contains("[{\\\"Name\\\":\\\"a.doc\\\",\\\"Type\\\":\\\".doc\\\",\\\"IsEdit\\\":false},{\\\"Name\\\":\\\"b.doc\\\"", Value(log, "FFile"));
            // A FileCount of 2 with only one file listed is reported as an interrupted upload
            // (文件上传中断，数量不一致).
            log = runner.Steps(Upload("FFileUpload", "a.doc").Replace("`FileCount`: 1", "`FileCount`: 2"));
            Assert.Equal("value FText = \"文件上传中断，数量不一致\"", Value(log, "FText"));
        }

        [Fact]
        public void TestAccessoryYzjEditBindsItsControlsAndKeepsEveryUploadNotDeleted()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_Yzj TestAccessoryYzjEdit");
            // The camera control gets upload type 2, and the FADDFILE image is bound to tap the
            // file control's upload button.
            Assert.Contains("FADDCAMERACTRL.uploadtype \"2\"", log);
            Assert.Contains("action bindFileProxyEvent {\"selecter\":\"img[data-kdid='FADDFILE']\",\"target\":\"div[upload-bt-kdid='FADDFILECTRL']\",\"eventName\":\"tap\"}", log);
            runner.Steps(Upload("FAddCameraCtrl", "c1.jpg"));
            log = runner.Steps(Upload("FAddFileCtrl", "f1.pdf"));
            Assert.Contains("[{\\\"Name\\\":\\\"c1.jpg\\\",\\\"Type\\\":\\\".jpg\\\",\\\"IsEdit\\\":false},{\\\"Name\\\":\\\"f1.pdf\\\",\\\"Type\\\":\\\".pdf\\\"", Value(log, "FFile"));
            // Deleting by Name drops c1.jpg from the list; later uploads add to what remains, and
            // a name with no extension gets an empty Type.
            runner.Steps("event MobileDeleteFile {`Key`: `FAddCameraCtrl`, `FileNameArray`: [{`Name`: `c1.jpg`}]}");
            log = runner.Steps(Upload("FAddFileCtrl", "scan"));
            Assert.Contains("[{\\\"Name\\\":\\\"f1.pdf\\\",\\\"Type\\\":\\\".pdf\\\",\\\"IsEdit\\\":false},{\\\"Name\\\":\\\"scan\\\",\\\"Type\\\":\\\"\\\"", Value(log, "FFile"));
        }

        [Fact]
        public void TestMobilelistAccessoryEditFillsFourRowsAndRefillsThem()
        {
            var runner = Runner();
            // The button fills four rows with 9, 5, 1 and 0 photos; the last row gets no
            // FFileUpdate value at all.
            runner.Steps("open MOB_ListAccessory TestMobilelistAccessoryEdit", "event AfterButtonClick {`Key`: `FButton`}");
            var rows = (Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)runner.Host.Top.Model.DataObject["FMobileListViewEntity"];
            Assert.Equal(new[] { "共有9张照片", "共有5张照片", "共有1张照片", "共有0张照片" }, rows.Select(r => (string)r["FText"]));
            Assert.Equal(9, Newtonsoft.Json.Linq.JObject.Parse((string)rows[0]["FFileUpdate"])["Data"].Count());
            Assert.Null(rows[3]["FFileUpdate"]);
        }

        [Fact]
        public void TestMobileTradeGoodsEditShowsNinePictures()
        {
            var runner = Runner();
            var log = runner.Steps("open MOB_TradeGoods TestMobileTradeGoodsEdit");
            var value = Newtonsoft.Json.Linq.JObject.Parse((string)runner.Host.Top.Model.GetValue("FAccessoryField"));
            Assert.Equal("Test001", (string)value["BillId"]);
            // The attachment field lists 1.jpg to 9.jpg in order, and the view is refreshed for
            // it.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => i + ".jpg"), value["Data"].Select(f => (string)f["Name"]));
            Assert.Contains("updateview FAccessoryField", log);
        }
    }
}
