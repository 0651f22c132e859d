// Stand-in for the host platform's file server and file helpers (not the real thing): the file
// server is an outside server; this one keeps the uploaded bytes by file id in the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.Core.Object.Enum;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.FileServer.Core
{
    public class FileUploadResult
    {
        public bool Success { get; set; }
        public string FileId { get; set; }
        public string Message { get; set; }
    }
}

namespace Kingdee.BOS.FileServer.Core.Object
{
    public class TFileInfo
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public Context CTX { get; set; }
        public bool Last { get; set; }
        public Stream Stream { get; set; }
        public string FilePath { get; set; }
    }

    public class NailFileInfo
    {
        public string ThumbnailId { get; set; }
        public byte[] ThumbnailContent { get; set; }
        public int MasterWidth { get; set; }
        public int MasterHeight { get; set; }
        public string ThumbnailSizeArg { get; set; }
    }
}

namespace Kingdee.BOS.FileServer.Core.Object.Enum
{
    public enum DocumentType
    {
        Other,
        Image,
    }
}

namespace Kingdee.BOS.FileServer.Core.Utils
{
    public static class DocumentTypeHelper
    {
        private static readonly string[] Images = { ".jpg", ".jpeg", ".bmp", ".png", ".gif" };

        public static DocumentType GetDocumentType(string extension)
            => Images.Contains((extension ?? "").ToLowerInvariant()) ? DocumentType.Image : DocumentType.Other;

        public static bool NeedConvertToNail(DocumentType type) => type == DocumentType.Image;
    }

    /// <summary>A renderer, not rebuilt: the thumbnail is a copy of the picture, its size unknown (0).</summary>
    public static class ResizePicture
    {
        public static void Convert(string source, string target, ref string sizeArg, out int width, out int height)
        {
            Host.Write("resizepicture " + Path.GetFileName(source));
            File.Copy(source, target);
            width = height = 0;
        }
    }

    public static class CommonFunctionUtil
    {
        public static string FilterInvalidCharacterForFileName(string name)
            => new string((name ?? "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());

        /// <summary>The temporary name of an attachment: data centre, attachment id and title.</summary>
        public static string GetFileName(Context ctx, string id, string title) => string.Format("{0}_{1}_{2}", ctx.DBId, id, title);
    }
}

namespace Kingdee.BOS.FileServer.ProxyService
{
    /// <summary>The file server: files are FileServerFile rows (Id, FileName, Data), their chunks appended as they come.</summary>
    public class UpDownloadService
    {
        private static List<DynamicObject> Files => Host.Current.Store.Rows("FileServerFile");

        public FileUploadResult UploadAttachment(TFileInfo info)
        {
            var bytes = new MemoryStream();
            info.Stream.CopyTo(bytes);
            var row = info.FileId == null ? null : Files.FirstOrDefault(r => Convert.ToString(r["Id"]) == info.FileId);
            if (row == null)
            {
                if (info.FileId != null) return new FileUploadResult { FileId = info.FileId, Message = "no file " + info.FileId };
                row = Host.Current.Store.Save("FileServerFile", new DynamicObject { ["Id"] = Guid.NewGuid().ToString("N"), ["FileName"] = info.FileName, ["Data"] = new byte[0] });
            }
            row["Data"] = ((byte[])row["Data"]).Concat(bytes.ToArray()).ToArray();
            Host.Write("fileserver upload " + info.FileName + " " + bytes.Length + (info.Last ? " last" : ""));
            return new FileUploadResult { Success = true, FileId = Convert.ToString(row["Id"]) };
        }

        public byte[] GetFileData(TFileInfo info)
        {
            Host.Write("fileserver get " + info.FileId);
            // An unknown id gives null here, so DownloadSaveLocal writes no file for it.
            return (byte[])Files.FirstOrDefault(r => Convert.ToString(r["Id"]) == info.FileId)?["Data"];
        }

        public void DownloadSaveLocal(TFileInfo info)
        {
            var data = this.GetFileData(info);
            if (data != null) File.WriteAllBytes(info.FilePath, data);
        }

        public FileUploadResult Delete(TFileInfo info)
        {
            Host.Write("fileserver delete " + info.FileId);
            var removed = Files.RemoveAll(r => Convert.ToString(r["Id"]) == info.FileId);
            return new FileUploadResult { Success = removed > 0, FileId = info.FileId, Message = removed > 0 ? null : "no file " + info.FileId };
        }
    }
}

namespace Kingdee.BOS.ServiceHelper.FileServer
{
    public static class FileServerHelper
    {
        /// <summary>The storage type of attachments: StorageType of the FileServerSetting row (0, the database, when none).</summary>
        public static int GetFileStorgaeType(Context ctx)
            => System.Convert.ToInt32(Host.Current.Store.Rows("FileServerSetting").FirstOrDefault()?["StorageType"] ?? 0);

        /// <summary>
        /// ctx is not read in this stub, so every context gets the StorageType of the first
        /// FileServerSetting row in the one shared store.
        /// </summary>
        public static bool UsedFileServer(Context ctx) => GetFileStorgaeType(ctx) != 0;

        /// <summary>Stores a thumbnail as a BOS_Thumbnail row.</summary>
        public static void SaveNailInfo(Context ctx, NailFileInfo info)
            => Host.Current.Store.Rows("BOS_Thumbnail").Add(new DynamicObject { ["Id"] = info.ThumbnailId, ["Content"] = info.ThumbnailContent });
    }
}
