/*
 * Fetches every attachment record stored under one fixed bill key and writes each file's bytes
 * into the web application's temporary folder. The bytes come either from the file server or from
 * the record itself. Each saved file is described by name and extension in an accessory value,
 * which is serialized into FAccessoryField. Records whose bytes cannot be obtained are skipped and
 * named in the FLog text instead.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.ProxyService;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.ServiceHelper.FileServer;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using File = Kingdee.BOS.Mobile.Metadata.ControlDataEntity.File;

namespace Kingdee.BOS.Mobile.FormPlugIns.Test
{
    [System.ComponentModel.Description("测试附件下载")]
    public class TestAccessoryDownload : Kingdee.BOS.Mobile.PlugIn.AbstractMobilePlugin
    {
        public override void ButtonClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase("FDownload", e.Key))
            {
                // The target folder is the application's physical root plus the temp-path
                // constant. It must already exist, because File.WriteAllBytes does not create
                // missing directories.
                string savedPath = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
                string billID = "D00001";
                OQLFilter filter = OQLFilter.CreateHeadEntityFilter(string.Format("FInterID = '{0}'", billID));
                DynamicObject[] attachments = BusinessDataServiceHelper.Load(this.Context, "BOS_Attachment", null, filter);
                List<File> results = new List<File>();
                StringBuilder builder = new StringBuilder();
                foreach (var attachment in attachments)
                {
                    byte[] bytData = null;
                    // A FileStorage of 1 fetches the bytes from the file server by FileId. If the
                    // file server is not in use, bytData stays null and the record is reported as
                    // failed below. Any other value reads the inline Attachment column.
                    if (Convert.ToInt16(attachment["FileStorage"]) == 1)
                    {
                        if (FileServerHelper.UsedFileServer(this.Context))
                        {
                            UpDownloadService srv = new UpDownloadService();
                            TFileInfo fileInfo = new TFileInfo()
                            {
                                FileId = attachment["FileId"].ToString(),
                                CTX = this.Context,
                            };
                            bytData = srv.GetFileData(fileInfo);
                        }
                    }
                    else if (attachment["Attachment"] != null)
                    {
                        bytData = (byte[])attachment["Attachment"];
                    }
                    if (bytData == null)
                    {
                        builder.AppendLine("未能下载附件：" + attachment["AttachmentName"]);
                        continue;
                    }
                    // Names are DBId_Id_name, so equal attachment names from different records or
                    // databases do not overwrite each other. Path.GetFileName drops any directory
                    // part of the stored name. For example, record Id 42 named report.pdf in
                    // database X is written as X_42_report.pdf.
                    string path = Path.Combine(savedPath, string.Format("{0}_{1}_{2}", this.Context.DBId, attachment["Id"], Path.GetFileName(Convert.ToString(attachment["AttachmentName"]))));
                    System.IO.File.WriteAllBytes(path, bytData);
                    results.Add(new File()
                    {
                        Name = attachment["AttachmentName"].ToString(),
                        Type = attachment["ExtName"].ToString(),
                    });
                }
                var accessoryValue = new AccessoryData()
                {
                    FormId = View.BusinessInfo.GetForm().Id,
                    BillId = "Test001",
                    Data = results,
                };
                Model.SetValue("FAccessoryField", accessoryValue.ToJsonString());
                // The success line is added only when at least one file was written, after a blank
                // line that separates it from any failure messages.
                if (results.Count > 0)
                {
                    builder.AppendLine();
                    builder.AppendLine(string.Join(",", results.Select(f => f.Name).ToArray()) + ",下载成功。");
                }
                Model.SetValue("FLog", builder.ToString());
            }
            base.ButtonClick(e);
        }
    }
}
