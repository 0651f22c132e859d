// Stand-in for the host platform's mobile attachment controls (not the real thing): attachment
// field data, the upload control and the client's upload and delete events.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity
{
    /// <summary>The value of an attachment field or control: the files of one bill.</summary>
    public class AccessoryData
    {
        public string FormId { get; set; }
        public string BillId { get; set; }
        public List<File> Data { get; set; }

        public string ToJsonString() => Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
    }

    public class File
    {
        public string FileID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsEdit { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.Args
{
    /// <summary>The client's upload has ended: the files it put in the temporary folder.</summary>
    public class MobileUploadEventArgs : System.EventArgs
    {
        public string Key { get; set; }
        public List<FiledUploadEntity> FileNameArray { get; set; } = new List<FiledUploadEntity>();
        public int FileCount { get; set; }
    }

    public class FiledUploadEntity
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string OldName { get; set; }
        public bool IsSuccess { get; set; }
        public bool isNewFile { get; set; }
    }

    /// <summary>The user removed uploaded files from a control.</summary>
    public class MobileDeleteFileEventArgs : System.EventArgs
    {
        public string Key { get; set; }
        public List<File> FileNameArray { get; set; } = new List<File>();
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    /// <summary>An upload control: a batch upload is a client action, logged; the client answers with AfterMobileUpload.</summary>
    public class FileUploadControl : Control
    {
        public void UploadFieldBatch() => Host.Write("uploadbatch " + this.Key);
    }
}

namespace Kingdee.BOS.Mobile.BusinessEntity.BillGlobalParam
{
    /// <summary>A bill's global parameters, read from its stored BillGlobalParameter row.</summary>
    public class BillGlobalParameter
    {
        private readonly DynamicObject _row;

        public BillGlobalParameter(DynamicObject row) { _row = row; }

        public bool IsSameAttachmentDeleterMaker => System.Convert.ToBoolean(_row["IsSameAttachmentDeleterMaker"] ?? false);
    }
}
