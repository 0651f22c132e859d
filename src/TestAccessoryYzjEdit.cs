/*
 * Wires three image buttons to upload controls and keeps a JSON list of uploaded files in an
 * attachment field. After binding, it sends one bindFileProxyEvent action per image and control
 * pair, so a tap on the image reaches its upload control, and it sets each control's upload type.
 * Uploads append to _files, and the whole list is serialised together with the form id and a fixed
 * bill id into FFile. Deletions remove entries from _files, so the next write leaves them out.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("附件测试-云之家")]
    public class TestAccessoryYzjEdit : AbstractMobilePlugin
    {
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            JSONObject jsb = new JSONObject();
            // Replaces the object from the line above; each pair below gets a fresh object so the
            // three actions do not share keys.
            jsb = new JSONObject();
            // The selector names the visible image and the target names the upload control that
            // receives its tap.
            jsb.Put("selecter", "img[data-kdid='FADDCAMERA']");
            jsb.Put("target", "div[upload-bt-kdid='FADDCAMERACTRL']");
            jsb.Put("eventName", "tap");
            this.View.AddAction("bindFileProxyEvent", jsb);
            jsb = new JSONObject();
            jsb.Put("selecter", "img[data-kdid='FADDPHOTO']");
            jsb.Put("target", "div[upload-bt-kdid='FADDPHOTOCTRL']");
            jsb.Put("eventName", "tap");
            this.View.AddAction("bindFileProxyEvent", jsb);
            jsb = new JSONObject();
            jsb.Put("selecter", "img[data-kdid='FADDFILE']");
            jsb.Put("target", "div[upload-bt-kdid='FADDFILECTRL']");
            jsb.Put("eventName", "tap");
            this.View.AddAction("bindFileProxyEvent", jsb);
            // Each upload control gets its own upload type code, one per button.
            this.View.GetControl("FADDCAMERACTRL").SetCustomPropertyValue("uploadtype", "2");
            this.View.GetControl("FADDPHOTOCTRL").SetCustomPropertyValue("uploadtype", "3");
            this.View.GetControl("FADDFILECTRL").SetCustomPropertyValue("uploadtype", "1");
        }
        public override void AfterMobileUpload(MobileUploadEventArgs e)
        {
            base.AfterMobileUpload(e);
            // Appends to what earlier uploads left in _files, so FFile holds the running list
            // rather than only this batch.
            foreach (var item in e.FileNameArray)
            {
                // The type keeps the dot, so "a.jpg" gives ".jpg"; a name with no dot gives an
                // empty type.
                var dotIndex = item.FileName.LastIndexOf('.');
                var type = dotIndex >= 0 ? item.FileName.Substring(dotIndex) : "";
                _files.Add(new File { Name = item.FileName, Type = type });
            }
            AccessoryData accessoryData = new AccessoryData
            {
                FormId = this.View.BusinessInfo.GetForm().Id,
                BillId = "Test001",
                Data = _files
            };
            this.View.Model.SetValue("FFile", accessoryData.ToJsonString());
            this.View.UpdateView("FFile");
        }

        public override void MobileDeleteFile(MobileDeleteFileEventArgs e)
        {
            base.MobileDeleteFile(e);
            // The deleted files leave the list too, so the next upload does not write them back.
            _files.RemoveAll(file => e.FileNameArray.Exists(deleted => deleted.Name == file.Name));
        }

        /// <summary>
        /// Lives as long as the plug-in instance; deleting a file in MobileDeleteFile takes it out
        /// of this list.
        /// </summary>
        private List<File> _files = new List<Metadata.ControlDataEntity.File>();

    }

}
