using System;
using System.ComponentModel;
using System.IO;
using Kingdee.BOS.Core.Base.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using System.Web;

namespace Kingdee.BOS.Mobile.FormPlugIns.Mall
{
    /// <summary>
    /// 商品基础资料表单插件
    /// </summary>
    /// <remarks>
    /// 1、该表单插件用于商城范例的"商品基础资料"，主要处理商品图片
    /// </remarks>
    [Description("商品基础资料表单插件")]
    public class CommodityBasePlugin : AbstractBasePlugIn
    {
        // 图片的相对路径
        private const string relativePath = @"TemplateFiles\pictures\";

        /// <summary>
        /// 数据包绑定完成后触发该事件。
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            // The picture name is read from the data package and written back at the end, so a
            // newly generated name is stored with the record when it is saved.
            base.AfterBindData(e);
            //获取图片名称
            fileName = Convert.ToString(this.Model.DataObject["FPictureName"]);
            // 随机创建图片名称
            if (Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(fileName))
            {
                // Without a stored name, a name is built from unpadded date and time parts plus a
                // random number below 10000, for example 2024 1 5 9 3 7 and 42 giving
                // "20241593742.jpg". Because the parts are not padded, different times can give
                // the same digits.
                Random rnd = new Random();
                fileName = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString()
                    + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + rnd.Next(10000).ToString() + ".jpg";
            }
            // 获取图片的物理路径
            pictureName = this.GetFilePath(fileName);
            // 提取图片的二进制内容，并显示
            byte[] buffer = this.GetFile(fileName);
            // If no file exists yet, or the file is empty, FImage keeps its current value.
            if (buffer != null && buffer.Length > 0)
            {
                this.Model.SetValue("FImage", buffer);
            }
            this.Model.DataObject["FPictureName"] = fileName;
        }

        /// <summary>
        /// 保存数据包前触发该事件。
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeSave(BeforeSaveEventArgs e)
        {
            // A failed picture write is shown and cancels the save, so the record never names a
            // picture file that was not written.
            base.BeforeSave(e);
            try
            {
                //检测指定文件夹是否存在，不存在则创建
                if (!Directory.Exists(HttpContext.Current.Server.MapPath(relativePath)))
                    Directory.CreateDirectory(HttpContext.Current.Server.MapPath(relativePath));

                //获取当前图片的二进制字符流，存储为物理文件
                byte[] arrPicture = (byte[])this.Model.DataObject["FImage"];
                // pictureName was set in AfterBindData, so a save that is not preceded by binding
                // writes to an empty path and ends in the caught exception.
                if (arrPicture != null && arrPicture.Length > 0)
                {
                    // FileMode.Create truncates an existing file, so the new picture replaces the
                    // old one completely.
                    FileStream fileStream = new FileStream(pictureName, FileMode.Create, FileAccess.ReadWrite);
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.Write(arrPicture, 0, arrPicture.Length);
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                this.View.ShowErrMessage(ex.Message);
            }
        }

        /// <summary>
        /// 获取指定文件名称的物理文件内容
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private byte[] GetFile(string fileName)
        {
            // Returns null when the file is absent; callers treat null and an empty array alike.
            if (File.Exists(GetFilePath(fileName)))
            {
                using (FileStream fs = new FileStream(GetFilePath(fileName), FileMode.Open, FileAccess.Read))
                {
                    BinaryReader reader = new BinaryReader(fs);
                    // Reads the whole file at once; lengths above int.MaxValue would overflow the
                    // conversion.
                    return reader.ReadBytes(Convert.ToInt32(fs.Length));
                }
            }
            else
                return null;
        }

        // 通过文件的请求路径，获得其物理路径
        private string GetFilePath(string serverFileName)
        {
            // MapPath needs a live HttpContext, so this only works during a web request.
            return HttpContext.Current.Server.MapPath(relativePath + serverFileName);
        }

        #region 属性定义区
        // 图片的物理路径，以及存储数据库的图片名称（不带路径）
        private string pictureName = string.Empty;
        private string fileName = string.Empty;
        #endregion
    }
}
