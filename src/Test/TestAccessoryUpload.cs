/*
 * Lets a mobile user upload picked files and stores each one as an attachment record, either with
 * the bytes inline in the database or on the file server. A button click records the chosen target
 * in submitType and then starts the batch upload of FFileUpdate. AfterMobileUpload reads that
 * field, so the mode must be set before UploadFieldBatch is called. Uploaded files are read back
 * from the temporary folder, and all resulting records are saved in one call, with failures and
 * successes written to FLog.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.ProxyService;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.ServiceHelper.FileServer;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [Description("测试附件上传")]
    public class TestAccessoryUpload : AbstractMobilePlugin
    {
        /// <summary>
        /// Carries the storage target from ButtonClick to AfterMobileUpload; as an enum field it
        /// starts at DB.
        /// </summary>
        private SubmitType submitType;

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase("FSubmit2DB", e.Key))
            {
                this.submitType = SubmitType.DB;
                this.View.GetControl<FileUploadControl>("FFileUpdate").UploadFieldBatch();
            }
            else if (StringUtils.EqualsIgnoreCase("FSubmit2FileServer", e.Key))
            {
                // Checked here so that file-server mode never starts an upload while the file
                // server is off.
                if (!FileServerHelper.UsedFileServer(this.Context))
                {
                    View.ShowMessage("未启用文件服务器，无法实现上传。", MessageBoxType.Notice);
                    return;
                }
                this.submitType = SubmitType.FileServer;
                this.View.GetControl<FileUploadControl>("FFileUpdate").UploadFieldBatch();
            }
            base.ButtonClick(e);
        }

        public override void AfterMobileUpload(MobileUploadEventArgs e)
        {
            //文件临时目录
            string savedPath = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
            FormMetadata meta = (FormMetadata)MetaDataServiceHelper.Load(this.Context, "BOS_Attachment", true);
            List<DynamicObject> attachments = new List<DynamicObject>();
            StringBuilder builder = new StringBuilder();
            foreach (var uInfo in e.FileNameArray)
            {
                if (uInfo.IsSuccess)
                {
                    // Path.Combine returns FileName alone when it is rooted, and a name with ..
                    // segments can climb out of the folder, so IsInFolder confirms the resolved
                    // path before the file is read. Entries that fail this check, are missing, or
                    // did not upload successfully are skipped without a log line.
                    string path = Path.Combine(savedPath, uInfo.FileName);
                    if (IsInFolder(savedPath, path) && File.Exists(path))
                    {
                        byte[] fileData = File.ReadAllBytes(path);
                        DynamicObject attachment = new DynamicObject(meta.BusinessInfo.GetDynamicObjectType());
                        if (this.submitType == SubmitType.FileServer)
                        {
                            FileUploadResult result = this.UploadAttachment(uInfo.FileName, fileData);
                            if (!result.Success)
                            {
                                builder.AppendLine(string.Format("附件：{0}，上传失败：{1}", uInfo.FileName, result.Message));
                                // A failed file-server upload skips the record entirely, so no
                                // attachment row is saved for that file.
                                continue;
                            }
                            attachment["FileId"] = result.FileId;
                            attachment["FileStorage"] = '1';
                        }
                        else
                        {
                            attachment["Attachment"] = fileData;
                            attachment["FileStorage"] = '0';
                        }
                        attachment["AttachmentName"] = uInfo.FileName;
                        // Size in kilobytes rounded to two decimals; for example, 1536 bytes gives
                        // 1.5.
                        attachment["AttachmentSize"] = Math.Round(fileData.Length / 1024.0, 2);
                        attachment["EntryInterID"] = -1;
                        attachment["BillType"] = "Test_MOB_Accessory";
                        attachment["BillNo"] = "A00001";
                        attachment["InterID"] = "D00001";
                        attachment["CreateMen_Id"] = Convert.ToInt32(this.Context.UserId);
                        attachment["ModifyTime"] = attachment["CreateTime"] = TimeServiceHelper.GetSystemDateTime(this.Context);
                        attachment["ExtName"] = Path.GetExtension(uInfo.FileName);
                        attachments.Add(attachment);
                    }
                }
            }
            // All records go to the database in one Save. When nothing qualified, no save happens
            // and only failure messages, if any, are logged.
            if (attachments.Count > 0)
            {
                BusinessDataServiceHelper.Save(this.Context, attachments.ToArray());
                builder.AppendLine();
                builder.AppendLine(string.Join(",", attachments.Select(dyn => Convert.ToString(dyn["AttachmentName"])).ToArray()) + ",上传成功");
            }
            this.Model.SetValue("FLog", builder.ToString());
            base.AfterMobileUpload(e);
        }

        /// <summary>
        /// Resolves both paths to absolute form and compares them case-insensitively. The added
        /// trailing separator matters: with folder C:\app\temp, the path C:\app\temp2\a.txt would
        /// pass a bare prefix test but fails against C:\app\temp\. C:\app\temp\..\web.config
        /// resolves to C:\app\web.config and also fails.
        /// </summary>
        private static bool IsInFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the bytes in chunks of at most 3,145,728 bytes (3 MiB). The first call passes a
        /// null FileId, and each later call passes the FileId returned by the previous one; Last is
        /// true only for the final chunk. A 7 MiB file goes out as 3, 3 and 1 MiB, with Last set on
        /// the third. The first failing chunk's result is returned as is. An empty array makes no
        /// call and returns success with a null FileId.
        /// </summary>
        private FileUploadResult UploadAttachment(string fileName, byte[] dataBuff)
        {
            UpDownloadService srv = new UpDownloadService();
            int offset = 0;
            int readBytesLength = 0;
            string fileId = null;
            byte[] readBuff = null;

            while (offset < dataBuff.Length)
            {
                readBytesLength = dataBuff.Length - offset >= 3145728 ? 3145728 : dataBuff.Length - offset;
                readBuff = new byte[readBytesLength];
                Array.Copy(dataBuff, offset, readBuff, 0, readBytesLength);
                offset = offset + readBytesLength;
                using (MemoryStream ms = new MemoryStream(readBuff))
                {
                    TFileInfo fileInfo = new TFileInfo()
                    {
                        FileId = fileId,
                        FileName = fileName,
                        CTX = this.Context,
                        Last = offset >= dataBuff.Length,
                        Stream = ms,
                    };
                    FileUploadResult res = srv.UploadAttachment(fileInfo);
                    fileId = res.FileId;
                    if (!res.Success)
                    {
                        return res;
                    }
                }
            }
            return new FileUploadResult()
            {
                Success = true,
                FileId = fileId
            };
        }

        private enum SubmitType
        {
            DB = 0,
            FileServer = 1
        }
    }
}
