/*
 * Exercises handwritten-signature plug-ins: the profile page that keeps the signet bytes and path
 * on the SEC_User row, and a generic page that answers an image path and base64 data taken from
 * session values. Start opens a bare parent form first so each signature page has somewhere to
 * return its answer, which shows up as a "return" log line. A drawing page answers a data URL; the
 * signature page strips its prefix, and only on save or OK writes bytes to the profile, a file
 * under the runner's web root, and an operation log row.
 */
using System.IO;
using System.Linq;
using Example;
using Kingdee.BOS.Mobile;
using Xunit;

namespace FormPlugIns.Tests
{
    public class SignatureTests
    {
        private const string Data = @"{
          `store`: { `SEC_User`: [ { `Id`: 100, `Name`: `张伟`, `Signet`: { `base64`: `AQID` }, `SignetPath`: `FileUpLoadServices/UploadFiles/signet.png` } ] },
          `session`: { `sign_signImagePath`: `FileUpLoadServices/UploadFiles/old.png`, `sign_signImageData`: `AQID` },
          `forms`: { `MOB_HandwrittenSign`: { `caption`: `手写签名` } },
          `plugins`: {
            `MOB_AddHandwrittenSign`: `Kingdee.BOS.Mobile.FormPlugIns.MobAddHandwrittenSignEdit`,
            `MOB_CAddHandwrittenSign`: `Kingdee.BOS.Mobile.FormPlugIns.Business.MobCAddHandwrittenSignEdit` }
        }";

        /// <summary>
        /// Both open commands take trailing key=value pairs that become open parameters, such as
        /// SignDirection or signAppearance_key.
        /// </summary>
        private const string Own = "open MOB_HandwrittenSign Kingdee.BOS.Mobile.FormPlugIns.Business.MobHandwrittenSignEdit";

        private const string Generic = "open MOB_CHandwrittenSign MobCHandwrittenSignEdit";

        /// <summary>
        /// The "-" in the open command opens MOB_Bill with no plug-in, only as a parent form.
        /// </summary>
        private static Runner Start(string data = Data)
        {
            var runner = Play.With(data);
            runner.Steps("open MOB_Bill -");
            return runner;
        }

        /// <summary>
        /// Simulates the client posting a drawn image under the addSignature key, which the drawing
        /// page answers and then closes on.
        /// </summary>
        private static string Draw(string dataUrl) => "event AfterMobileClientRequest {`Key`: `addSignature`, `Value`: `" + dataUrl + "`}";

        /// <summary>
        /// The row is read back on every call so each assertion sees what the plug-in last saved to
        /// the store.
        /// </summary>
        private static Kingdee.BOS.Orm.DataEntity.DynamicObject User(Runner runner) => runner.Host.Store.Find("SEC_User", 100);

        [Fact]
        public void OwnSignatureDrawnOnThePortraitPopupIsSavedToTheProfileAndLogged()
        {
            // With the stored signet set to null, the new drawing is logged as an add (添加) rather
            // than a change.
            var runner = Start(Data.Replace("{ `base64`: `AQID` }", "null"));
            runner.Steps(Own + " SignDirection=Vertical");
            var add = runner.Steps("event ButtonClick {`Key`: `FADDBUTTON`}");
            Assert.Contains("showform MOB_AddHandwrittenSign (MobileShowParameter) Popup {`SignDirection`:`Vertical`}".Replace('`', '"'), add);
            Assert.Contains("pageclass kd-mob-add-handwritten-sign-vert", add);
            var drawn = runner.Steps(Draw("data:image/png;base64,BAUG"));
            Assert.Equal("return \"data:image/png;base64,BAUG\"", drawn[0]);
            Assert.Contains("close MOB_AddHandwrittenSign", drawn);
            Assert.Contains("operation log 保存: 手写签名 添加", drawn);
            // The drawn bytes replace the profile signet, and the same bytes are written to the
            // file the new SignetPath names, so one save writes both the row and the file.
            Assert.Equal(new byte[] { 4, 5, 6 }, (byte[])User(runner)["Signet"]);
            var path = (string)User(runner)["SignetPath"];
            Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes(runner.WebRoot + path));
            Assert.Contains("return {\"signature\":\"BAUG\",\"signaturePath\":\"" + path + "\"}", drawn);
            Assert.Single(runner.Host.Store.Rows("BOS_OperateLog"));
        }

        [Fact]
        public void OwnSignatureShowsTheStoredSignetOnTheLandscapePageAndAnUnchangedSaveWritesNothing()
        {
            var runner = Start();
            var open = runner.Steps(Own + " SignDirection=Horizontal");
            Assert.Contains("js mob_handwrittenSign.showSignature {\"kdid\":\"FSIGNIMGLAYOUT\",\"signature\":\"data:image/png;base64,AQID\"}", open);
            var change = runner.Steps("event ButtonClick {`Key`: `FCHANGEBUTTON`}");
            Assert.Contains("showform MOB_AddHandwrittenSign (MobileShowParameter) {\"SignDirection\":\"Horizontal\"}", change);
            Assert.Contains("pageclass kd-mob-add-handwritten-sign", change);
            // Closing the drawing page without drawing leaves the stored signet in place, so the
            // save answers the old values and writes no log row.
            runner.Steps("close");
            var save = runner.Steps("event ButtonClick {`Key`: `FMSAVE`}");
            Assert.Equal("return {\"signature\":\"AQID\",\"signaturePath\":\"FileUpLoadServices/UploadFiles/signet.png\"}", save[0]);
            Assert.Empty(runner.Host.Store.Rows("BOS_OperateLog"));
        }

        [Fact]
        public void OwnSignatureIsDeletedOnlyAfterYes()
        {
            var runner = Start();
            runner.Steps(Own);
            // Delete first asks for confirmation; answering No leaves the signet untouched.
            Assert.Equal(new[] { "message: 确定要删除电子签名吗？" }, runner.Steps("event ButtonClick {`Key`: `FDELBUTTON`}"));
            runner.Steps("return `No`");
            Assert.NotNull(User(runner)["Signet"]);
            runner.Steps("event ButtonClick {`Key`: `FDELBUTTON`}");
            var yes = runner.Steps("return `Yes`");
            Assert.Contains("operation log 保存: 手写签名 删除", yes);
            // After Yes the signature answers null while the path becomes an empty string,
            // matching the profile row checked below.
            Assert.Contains("return {\"signature\":null,\"signaturePath\":\"\"}", yes);
            Assert.Null(User(runner)["Signet"]);
            Assert.Equal("", User(runner)["SignetPath"]);
        }

        [Fact]
        public void MobileESignatureAnswersThePassedBytesAndLeavesTheProfile()
        {
            var runner = Start();
            // The page is opened straight with the e-signature flag and bytes, bypassing the open
            // command, so the passed bytes win over the profile's.
            var parameter = new MobileShowParameter { FormId = "MOB_HandwrittenSign" };
            parameter.CustomComplexParams["isMobileEsignature"] = true;
            parameter.CustomComplexParams["mobileEsignature"] = new byte[] { 1, 2, 3 };
            runner.Host.Open(parameter, typeof(Kingdee.BOS.Mobile.FormPlugIns.Business.MobHandwrittenSignEdit), runner.Host.Top);
            Assert.Contains("FTIPSLABLE.visible false", runner.Log);
            var save = runner.Steps("event ButtonClick {`Key`: `FMSAVE`}");
            // The answer carries the passed bytes and the fixed path mobileEsignature, while the
            // profile keeps its own path and no log row is written.
            Assert.Equal("return {\"signature\":\"AQID\",\"signaturePath\":\"mobileEsignature\"}", save.Single(l => l.StartsWith("return")));
            Assert.Equal("FileUpLoadServices/UploadFiles/signet.png", User(runner)["SignetPath"]);
            Assert.Empty(runner.Host.Store.Rows("BOS_OperateLog"));
        }

        [Fact]
        public void GenericSignatureRedrawnIsSavedAsAPngAndAnsweredThoughTheDrawingPageIsLeftAgain()
        {
            var runner = Start();
            var open = runner.Steps(Generic + " signAppearance_key=sign");
            Assert.Contains("js mob_handwrittenSign.showSignature {\"kdid\":\"FSIGNIMGLAYOUT\",\"signature\":\"data:image/png;base64,AQID\"}", open);
            Assert.Contains("showform MOB_CAddHandwrittenSign (DynamicFormShowParameter)", runner.Steps("event ButtonClick {`Key`: `FCHANGEBUTTON`}"));
            var drawn = runner.Steps(Draw("data:image/png;base64,BAUG"));
            Assert.Equal(new[] { "return \"data:image/png;base64,BAUG\"", "close MOB_CAddHandwrittenSign" }, drawn.Take(2));
            // Opening the drawing page again and closing it without drawing does not drop the
            // earlier drawing; FMOK still saves it.
            runner.Steps("event ButtonClick {`Key`: `FCHANGEBUTTON`}", "close");
            var ok = runner.Steps("event ButtonClick {`Key`: `FMOK`}");
            var path = ok.Single(l => l.StartsWith("file saved ")).Substring("file saved ".Length);
            // The new file name is 36 hex digits and hyphens followed by .png, so each save gets a
            // fresh file.
            Assert.Matches(@"^FileUpLoadServices/UploadFiles/[0-9a-f-]{36}\.png$", path);
            Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes(runner.WebRoot + path));
            Assert.Contains("return {\"signImagePath\":\"" + path + "\",\"signImageData\":\"BAUG\"}", ok);
        }

        [Fact]
        public void GenericSignatureWithoutADrawingWritesNoFileAndCancelAnswersNothing()
        {
            var runner = Start();
            runner.Steps(Generic + " signAppearance_key=sign");
            var ok = runner.Steps("event ButtonClick {`Key`: `FMOK`}");
            // Without a new drawing, OK answers the session path and data unchanged, writes no
            // file, and closes.
            Assert.Equal(new[] { "return {\"signImagePath\":\"FileUpLoadServices/UploadFiles/old.png\",\"signImageData\":\"AQID\"}", "close MOB_CHandwrittenSign" }, ok);
            // Opening the generic page without signAppearance_key shows the drawing page at once.
            Assert.Contains("showform MOB_CAddHandwrittenSign (DynamicFormShowParameter)", runner.Steps(Generic));
            runner.Steps("close");
            Assert.Equal(new[] { "close MOB_CHandwrittenSign" }, runner.Steps("event ButtonClick {`Key`: `FMCANCEL`}"));
        }

        [Fact]
        public void GenericSignatureDeletedAfterYesKeepsItsFileOnCancelAndLosesItOnOk()
        {
            var runner = Start();
            // The old file is created first so the test can see whether delete removes it.
            Directory.CreateDirectory(runner.WebRoot + "FileUpLoadServices/UploadFiles");
            File.WriteAllBytes(runner.WebRoot + "FileUpLoadServices/UploadFiles/old.png", new byte[] { 1, 2, 3 });
            runner.Steps(Generic + " signAppearance_key=sign", "event ButtonClick {`Key`: `FDELBUTTON`}", "return `Yes`");
            // Cancel after a confirmed delete only closes, so the old file stays on disk.
            Assert.Equal(new[] { "close MOB_CHandwrittenSign" }, runner.Steps("event ButtonClick {`Key`: `FMCANCEL`}"));
            Assert.True(File.Exists(runner.WebRoot + "FileUpLoadServices/UploadFiles/old.png"));
            runner.Steps(Generic + " signAppearance_key=sign", "event ButtonClick {`Key`: `FDELBUTTON`}", "return `Yes`");
            var ok = runner.Steps("event ButtonClick {`Key`: `FMOK`}");
            // OK after a confirmed delete removes the old file and answers empty strings for both
            // path and data.
            Assert.Contains("file deleted FileUpLoadServices/UploadFiles/old.png", ok);
            Assert.False(File.Exists(runner.WebRoot + "FileUpLoadServices/UploadFiles/old.png"));
            Assert.Contains("return {\"signImagePath\":\"\",\"signImageData\":\"\"}", ok);
        }
    }
}
