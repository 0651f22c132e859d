/*
 * Exercises attachment fields and upload controls on a mobile form. After binding, the
 * Test_MOB_Accessory form gets one sample file in FFile and one sample image in FImage, each
 * serialized as AccessoryData JSON. The buttons start a batch upload, send the client a
 * file-selection action or clear an image key. When an upload reports back, the uploaded names go
 * into a text field and are rebuilt into the matching attachment field through SetAccessoryField.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 附件控件测试
    /// </summary>
    [Description("附件测试")]
    public class TestAccessoryEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// 绑定后事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            if (StringUtils.EqualsIgnoreCase(View.BillBusinessInfo.GetForm().Id, "Test_MOB_Accessory"))
            {
                //模拟编辑态
                List<File> data = new List<File>() { new File() { Name = "3.doc", Type = "doc" } };
                var fileData = new AccessoryData() { FormId = View.BusinessInfo.GetForm().Id, BillId = "Test001", Data = data };
                // Setting the model value is paired with UpdateView so the changed field is pushed
                // to the client. The same pairing is used for FImage and in SetAccessoryField.
                View.Model.SetValue("FFile", fileData.ToJsonString());
                View.UpdateView("FFile");
                List<File> imgData = new List<File>() { new File() { Name = "logo.jpg", Type = "jpg" } };
                var imgFileData = new AccessoryData() { FormId = View.BusinessInfo.GetForm().Id, BillId = "Test001", Data = imgData };
                View.Model.SetValue("FImage", imgFileData.ToJsonString());
                View.UpdateView("FImage");
                // The upload control is seeded with the same JSON as FFile.
                View.GetControl("FFileUpload").SetValue(fileData.ToJsonString());
            }
        }
        /// <summary>
        /// 按钮点击后
        /// </summary>
        /// <param name="e"></param>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            if (StringUtils.EqualsIgnoreCase("FButton", e.Key))
            {
                View.GetControl<Mobile.PlugIn.ControlModel.FileUploadControl>("FFileUpload").UploadFieldBatch();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FButtonApp"))
            {
                var maxSize = 6;
                JSONObject paramsObj = new JSONObject();
                // MaxSize travels to the client inside the SelectFile action; the plug-in itself
                // enforces no limit.
                paramsObj.Put("MaxSize", maxSize);
                this.View.AddAction("SelectFile", paramsObj);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FButtonImg"))
            {
                this.View.GetControl("FButtonImg").SetCustomPropertyValue("imagekey", "");
            }
        }
        public override void AfterMobileUpload(MobileUploadEventArgs e)
        {
            base.AfterMobileUpload(e);
            var entityList = e.FileNameArray;
            //确保后台都往前台返回了
            if (e.FileNameArray.Count == e.FileCount)
            {
                var builder = new System.Text.StringBuilder();
                foreach (var item in entityList)
                {

                    var oldName = item.OldName;
                    builder.Append(oldName).Append(",");
                }
                // The success text follows a trailing comma, e.g. uploads a.doc and b.jpg give
                // a.doc,b.jpg,上传成功 in the default text.
                builder.Append(ResManager.LoadKDString("上传成功", "0021179030027326", SubSystemType.BOS, new object[0]));
                if (StringUtils.EqualsIgnoreCase(e.Key, "FFileUpload"))
                {
                    this.View.Model.SetValue("FText", builder.ToString());
                }
                if (StringUtils.EqualsIgnoreCase(e.Key, "FImageUpload"))
                {
                    this.View.Model.SetValue("FImageUrl", builder.ToString());
                }
                // For a key other than FFileUpload or FImageUpload, no text field changes, and
                // SetAccessoryField also sets nothing.
                SetAccessoryField(entityList, e.Key);
            }
            else
            {
                this.View.Model.SetValue("FText", "文件上传中断，数量不一致");
            }


        }
        /// <summary>
        /// Builds AccessoryData from the uploaded FileName values (not OldName) with the fixed bill
        /// id Test001. The type keeps the leading dot: report.pdf gives .pdf, and a name without a
        /// dot gives an empty type.
        /// </summary>
        private void SetAccessoryField(List<FiledUploadEntity> entityList, string key)
        {
            List<File> filelist = new List<File>();
            foreach (var item in entityList)
            {
                var dotIndex = item.FileName.LastIndexOf('.');
                var filetype = dotIndex >= 0 ? item.FileName.Substring(dotIndex) : "";
                filelist.Add(new File() { Name = item.FileName, Type = filetype });
            }
            var fileData = new AccessoryData() { FormId = View.BusinessInfo.GetForm().Id, BillId = "Test001", Data = filelist };
            if (StringUtils.EqualsIgnoreCase(key, "FFileUpload"))
            {
                this.View.Model.SetValue("FFile", fileData.ToJsonString());
                this.View.UpdateView("FFile");
            }
            if (StringUtils.EqualsIgnoreCase(key, "FImageUpload"))
            {
                this.View.Model.SetValue("FImage", fileData.ToJsonString());
                this.View.UpdateView("FImage");
            }

        }

        /// <summary>
        /// This override and the next one only forward to the base handlers.
        /// </summary>
        public override void MobileDeleteFile(MobileDeleteFileEventArgs e)
        {
            base.MobileDeleteFile(e);
        }

        public override void OnMobilePageActive(MobilePageActiveEventArgs e)
        {
            base.OnMobilePageActive(e);
        }
    }
}
