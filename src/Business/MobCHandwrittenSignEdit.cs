/*
 * Mobile page that shows, replaces or deletes a handwritten signature and hands the result back to
 * the page that opened it. OnInitialize reads the title, and through the signAppearance_key
 * parameter it reads the existing image path and base64 data from the parent's session.
 * AfterBindData then shows that image, or opens the drawing page at once when there is none. A
 * drawn signature comes back through AddSignatureCallBack, where it is compressed and shown. It is
 * written to a new temporary file only when the user confirms with FMOK, which also carries out a
 * pending delete and returns the path and data to the parent; FMCANCEL closes without returning
 * anything.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [HotUpdate]
    [Description("移动通用手写签名")]
    public class MobCHandwrittenSignEdit : AbstractMobilePlugin
    {

        private const string FTITLELABLEKEY = "FTITLELABLE";


        private const string FTIPSLABLEKEY = "FTIPSLABLE";


        private const string FTABMENUFIELDKEY = "FTABMENUFIELD";


        private const string FSIGNFLOWLAYOUTKEY = "FSIGNFLOWLAYOUT";


        private const string FADDFLOWLAYOUTKEY = "FADDFLOWLAYOUT";


        /// <summary>
        /// Holds the path of the signature image file. It is read from the parent's session,
        /// replaced by SaveSignData with a new file path and emptied by a confirmed delete, and its
        /// extension picks the image type used for display.
        /// </summary>
        private string _relativePath = string.Empty;


        /// <summary>
        /// After AddSignatureCallBack this holds compressed base64 without the data URI prefix,
        /// which SaveSignData decodes directly. An empty or blank value means there is no
        /// signature, and it decides which layout is visible.
        /// </summary>
        private string _signatureStr;


        /// <summary>
        /// Filled with the image type and the base64 text; for example, "png" gives
        /// "data:image/png;base64,...".
        /// </summary>
        private readonly string _dataImgFormat = "data:image/{0};base64,{1}";


        private string _title = string.Empty;


        /// <summary>
        /// Set once a signature has been drawn on this page. SaveSignData writes a new file only
        /// then, so an unchanged session signature goes back with its old path.
        /// </summary>
        private bool _isAddSign;


        /// <summary>
        /// The path of the file that a confirmed delete removes when the page is saved; null until
        /// then.
        /// </summary>
        private string _delRelativePath;


        #region 生命周期

        /// <summary>
        /// Without signAppearance_key or a parent view, the page starts with no path and no
        /// signature.
        /// </summary>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            this._title = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("title"));
            string signKey = ObjectUtils.Object2String(e.Paramter.GetCustomParameter("signAppearance_key"));
            if (!string.IsNullOrWhiteSpace(signKey) && base.View.ParentFormView != null)
            {
                this._relativePath = ObjectUtils.Object2String(base.View.ParentFormView.Session[signKey + "_signImagePath"]);
                this._signatureStr = ObjectUtils.Object2String(base.View.ParentFormView.Session[signKey + "_signImageData"]);
            }
            this.LoadHtmlTemplate();
        }
        
        /// <summary>
        /// When no title was passed, the title label keeps its designed text. The layouts are set
        /// here without UpdateView, and with no signature the drawing page opens at once.
        /// </summary>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._title))
            {
                base.View.GetControl("FTITLELABLE").SetValue(this._title);
            }
            this.SetSignatureLayoutShow(false);
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._signatureStr))
            {
                this.ShowAddSignatureForm();
                return;
            }
            this.ShowSignatureInPage(this._signatureStr);
        }
        #endregion

        #region 插件事件
        /// <summary>
        /// FCHANGEBUTTON and FADDBUTTON both open the drawing page, while FDELBUTTON only asks for
        /// confirmation; the clearing itself happens in IsDelSignatureCallBack.
        /// </summary>
        public override void ButtonClick(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key)
            {
                case "FCHANGEBUTTON":
                case "FADDBUTTON":
                    {
                        this.ShowAddSignatureForm();
                        break;
                    }
                case "FMCANCEL":
                    {
                        this.CloseSignatureForm(true);
                        break;
                    }
                case "FMOK":
                    {
                        this.SaveSignData();
                        break;
                    }
                case "FDELBUTTON":
                    {
                        base.View.ShowMessage(ResManager.LoadKDString("确定要删除签名吗？", "00215424030041957", SubSystemType.MOBILE), MessageBoxOptions.YesNo, this.IsDelSignatureCallBack, "", MessageBoxType.Notice);
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// 加载移动端HTML文件
        /// </summary>
        private void LoadHtmlTemplate()
        {
            base.View.SetActivePageClassName("kd-mob-handwritten-sign");
            base.View.SetControlCustomProperty(FTABMENUFIELDKEY, "className", "kd-mob-xwf-bottom-menu-wrap");
            base.View.AddHtmlFragments("../mobile/template/mob/mob_handwrittenSign.html", "");
        }

        /// <summary>
        /// 显示手写签名页面
        /// </summary>
        private void ShowAddSignatureForm()
        {
            DynamicFormShowParameter dynamicFormShowParameter = new DynamicFormShowParameter();
            dynamicFormShowParameter.FormId = "MOB_CAddHandwrittenSign";
            base.View.ShowForm(dynamicFormShowParameter, this.AddSignatureCallBack);
        }

        /// <summary>
        /// 手写签名页面返回后回调
        /// </summary>
        /// <param name="formResult"></param>
        private void AddSignatureCallBack(FormResult formResult)
        {
            // A null result or null ReturnData leaves the current signature and flags unchanged.
            if (formResult == null || formResult.ReturnData == null)
            {
                return;
            }
            string signData = Convert.ToString(formResult.ReturnData);
            StringBuilder stringBuilder = new StringBuilder();
            string base64;
            if (ImageUtil.IsHtmlBase64Image(signData))
            {
                // Splits "data:image/png;base64,XXXX" after the comma: the prefix is kept for
                // display and only the base64 part is compressed and stored. Example: a
                // 30-character prefix yields start = 31.
                int start = signData.IndexOf(',') + 1;
                int length = signData.Length - start;
                if (length > 0 && start > 0 && start + length <= signData.Length)
                {
                    base64 = StringUtils.SubStr(signData, start, length, "");
                    string prefix = StringUtils.SubStr(signData, 0, start, "");
                    stringBuilder.Append(prefix);
                }
                else
                {
                    // When nothing follows the comma, the whole string is passed on for
                    // compression.
                    base64 = signData;
                }
            }
            else
            {
                base64 = signData;
            }
            // Only the compressed base64 is kept in _signatureStr, and the displayed string puts
            // the original prefix back in front of it. When there is no prefix,
            // ShowSignatureInPage builds one.
            this._signatureStr = ImageUtil.CompressImage(base64, 400, 0, CompressImageType.None, 70, 32);
            stringBuilder.Append(this._signatureStr);
            this.SetSignatureLayoutShow(true);
            this.ShowSignatureInPage(stringBuilder.ToString());
            this._isAddSign = true;
        }

        /// <summary>
        /// 页面展示签名图片
        /// </summary>
        /// <param name="signatureStr">签名base64</param>
        private void ShowSignatureInPage(string signatureStr)
        {
            // Accepts either a full data URI or bare base64. For bare base64 the type comes from
            // the extension of _relativePath: "temp/a.png" gives start 7, length 3 and "png". A
            // path that is empty or has no dot falls back to "jpg".
            string imageData;
            if (ImageUtil.IsHtmlBase64Image(signatureStr))
            {
                imageData = signatureStr;
            }
            else
            {
                string imageType = null;
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._relativePath) && this._relativePath.LastIndexOf(".") >= 0)
                {
                    int start = this._relativePath.LastIndexOf(".") + 1;
                    int length = this._relativePath.Length - start;
                    if (start > 0 && length > 0 && start + length <= this._relativePath.Length)
                    {
                        imageType = StringUtils.SubStr(this._relativePath, start, length, "");
                    }
                }
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(imageType))
                {
                    imageType = "jpg";
                }
                imageData = string.Format(this._dataImgFormat, imageType, signatureStr);
            }
            // The client script draws the image into the FSIGNIMGLAYOUT control.
            JSONObject jsParam = new JSONObject();
            jsParam["kdid"] = "FSIGNIMGLAYOUT";
            jsParam["signature"] = imageData;
            base.View.InvokeMobileClientJsMethod("mob_handwrittenSign.showSignature", jsParam);
        }

        /// <summary>
        /// 保存签名数据
        /// </summary>
        private void SaveSignData()
        {
            // The new file gets a GUID name ending in .png under KeyConst.TEMPFILEPATH, and
            // _relativePath moves to it so the parent receives the new path. FromBase64String
            // throws a FormatException if _signatureStr is not plain base64.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._signatureStr) && this._isAddSign)
            {
                byte[] imageBytes = System.Convert.FromBase64String(this._signatureStr);
                string fileName = Guid.NewGuid().ToString() + ".png";
                this._relativePath = KeyConst.TEMPFILEPATH + "/" + fileName;
                ESignatureUtil.SaveImageToPath(imageBytes, this._relativePath);
            }
            // A deleted signature's file goes only now, so a cancelled page leaves the parent's
            // path pointing at its file.
            if (this._delRelativePath != null)
            {
                ESignatureUtil.DeleteImageFromPath(this._delRelativePath);
            }
            this.CloseSignatureForm(false);
        }

        /// <summary>
        /// 关闭手机签名
        /// </summary>
        /// <param name="isCancel"></param>
        private void CloseSignatureForm(bool isCancel = false)
        {
            // Data is returned only when the close is not a cancel and a parent exists. After a
            // confirmed delete with no new drawing, both values go back empty.
            if (base.View.ParentFormView != null && !isCancel)
            {
                JSONObject returnData = new JSONObject();
                returnData["signImagePath"] = this._relativePath;
                returnData["signImageData"] = this._signatureStr;
                base.View.ReturnToParentWindow(returnData);
            }
            base.View.Close();
        }

        /// <summary>
        /// 确认删除签名
        /// </summary>
        /// <param name="result"></param>
        private void IsDelSignatureCallBack(MessageBoxResult result)
        {
            // The ?? keeps the first path recorded. If the user deletes again after drawing a
            // replacement that has not been saved, _relativePath is already empty, and the file
            // still waiting for deletion is not lost. Choosing No changes nothing.
            if (result == MessageBoxResult.Yes)
            {
                // The file is deleted only when the page is saved; cancelling the page keeps it.
                this._delRelativePath = this._delRelativePath ?? this._relativePath;
                this._relativePath = string.Empty;
                this._signatureStr = string.Empty;
                this.SetSignatureLayoutShow(true);
            }
        }

        /// <summary>
        /// 控制页面组件显示
        /// </summary>
        /// <param name="updateView"></param>
        private void SetSignatureLayoutShow(bool updateView = false)
        {
            // Exactly one of the signature layout and the add layout is visible, chosen by whether
            // _signatureStr is blank. When updateView is true, both controls are pushed to the
            // client at once.
            bool isEmpty = ObjectUtils.IsNullOrEmptyOrWhiteSpace(this._signatureStr);
            base.View.GetControl("FSIGNFLOWLAYOUT").Visible = !isEmpty;
            base.View.GetControl("FADDFLOWLAYOUT").Visible = isEmpty;
            if (!updateView)
            {
                return;
            }
            base.View.UpdateView("FSIGNFLOWLAYOUT");
            base.View.UpdateView("FADDFLOWLAYOUT");
        }
    }
}
