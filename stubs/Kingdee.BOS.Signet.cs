// Stand-in for the host platform (not the real thing): image utilities, signature image files, the
// user profile's signet and the operation log. Images are not re-encoded: compressing logs the
// request and keeps the bytes.
using System;
using System.IO;
using System.Linq;
using System.Web;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Util
{
    public enum CompressImageType
    {
        None,
        Auto,
    }

    public static class ImageUtil
    {
        /// <summary>Whether the text is an image data URL ("data:image/png;base64,...").</summary>
        public static bool IsHtmlBase64Image(string text)
            => text != null && text.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase) && text.IndexOf(";base64,", StringComparison.OrdinalIgnoreCase) > 0;

        public static string CompressImage(string base64, int width, int height, CompressImageType type, int quality, int maxKb)
        {
            Host.Write("image compress " + width + "x" + height + " " + type + " q" + quality + " <=" + maxKb + "KB");
            return base64;
        }

        public static byte[] CompressImage(byte[] bytes, int width, int height, CompressImageType type, int quality, int maxKb, bool keepRatio, bool toPng)
        {
            Host.Write("image compress " + width + "x" + height + " " + type + " q" + quality + " <=" + maxKb + "KB");
            return bytes;
        }
    }
}

namespace Kingdee.BOS.Core.Util
{
    /// <summary>Signature image files under the web host's physical path.</summary>
    public static class ESignatureUtil
    {
        public static void SaveImageToPath(byte[] bytes, string relativePath)
        {
            var path = HttpContext.Current.Request.PhysicalApplicationPath + relativePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            Host.Write("file saved " + relativePath);
        }

        public static void DeleteImageFromPath(string relativePath)
        {
            var path = HttpContext.Current.Request.PhysicalApplicationPath + relativePath;
            if (string.IsNullOrWhiteSpace(relativePath) || !File.Exists(path)) return;
            File.Delete(path);
            Host.Write("file deleted " + relativePath);
        }
    }
}

namespace Kingdee.BOS.Core.Log
{
    public enum OperatingEnvironment
    {
        Web,
        Mobile,
    }

    public class LogObject
    {
        public string Description { get; set; }
        public OperatingEnvironment Environment { get; set; }
        public string ObjectTypeId { get; set; }
        public string OperateName { get; set; }
        public string pkValue { get; set; }
        public string SubSystemId { get; set; }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class UserServiceHelper
    {
        /// <summary>The user's profile row (SEC_User: Signet bytes, SignetPath), or null.</summary>
        public static DynamicObject GetSignetImage(Context ctx, long userId) => Host.Current.Store.Find("SEC_User", userId);

        /// <summary>Writes the signet to a file under the temporary folder and returns its relative path; no bytes delete the old file.</summary>
        public static string SaveSignetToTempFilePath(Context ctx, long userId, byte[] signet, string oldPath)
        {
            Kingdee.BOS.Core.Util.ESignatureUtil.DeleteImageFromPath(oldPath);
            if (signet == null) return string.Empty;
            var relativePath = Kingdee.BOS.Core.KeyConst.TEMPFILEPATH + "/signet_" + userId + ".png";
            Kingdee.BOS.Core.Util.ESignatureUtil.SaveImageToPath(signet, relativePath);
            return relativePath;
        }

        /// <summary>Stores the signet and its path in the user's profile row.</summary>
        public static void UpdateSignetImage(Context ctx, long userId, byte[] signet, string path)
        {
            var row = Host.Current.Store.Find("SEC_User", userId) ?? Host.Current.Store.Save("SEC_User", new DynamicObject { ["Id"] = userId });
            row["Signet"] = signet;
            row["SignetPath"] = path;
        }
    }

    public static class LogServiceHelper
    {
        /// <summary>Adds the entry to the operation log (BOS_OperateLog rows).</summary>
        public static void WriteLog(Context ctx, LogObject log)
        {
            Host.Current.Store.Rows("BOS_OperateLog").Add(new DynamicObject
            {
                ["Description"] = log.Description, ["Environment"] = log.Environment.ToString(), ["ObjectTypeId"] = log.ObjectTypeId,
                ["OperateName"] = log.OperateName, ["PkValue"] = log.pkValue, ["UserId"] = ctx.UserId,
            });
            Host.Write("operation log " + log.OperateName + ": " + log.Description);
        }
    }
}
