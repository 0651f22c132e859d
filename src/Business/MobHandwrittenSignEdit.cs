/*
 * Drives a mobile handwritten-signature page. OnInitialize reads the title, the mobile-signature
 * flag, its bytes and the sign direction from custom parameters and loads the HTML template.
 * AfterBindData then shows either the passed mobile signature or the user's stored signet image.
 * Button clicks open the add form, cancel, save or ask to delete, and every change ends in
 * UpdateSignetImage, which persists and logs only outside mobile-signature mode and only when the
 * value changed, then returns the result to the parent and closes. _signatureStr, _OldSignatureStr
 * and _signaturePath carry the state between these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Workflow.Models;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    /// <summary>
    /// 移动手写签名插件
    /// </summary>
    [Description("移动手写签名"), HotUpdate]
    public class MobHandwrittenSignEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// 标题控件
        /// </summary>
        private const string FTITLELABLEKEY = "FTITLELABLE";

        /// <summary>
        /// 操作提示控件
        /// </summary>
        private const string FTIPSLABLEKEY = "FTIPSLABLE";

        /// <summary>
        /// 顶部菜单
        /// </summary>
        private const string FTABMENUFIELDKEY = "FTABMENUFIELD";

        /// <summary>
        /// 签名布局
        /// </summary>
        private const string FSIGNFLOWLAYOUTKEY = "FSIGNFLOWLAYOUT";

        /// <summary>
        /// 设置（添加）签名布局
        /// </summary>
        private const string FADDFLOWLAYOUTKEY = "FADDFLOWLAYOUT";

        /// <summary>
        /// 文件路径
        /// </summary>
        private string _signaturePath = string.Empty;

        /// <summary>
        /// 原始签名值
        /// </summary>
        private string _OldSignatureStr;

        /// <summary>
        /// 当前签名值
        /// </summary>
        private string _signatureStr;

        /// <summary>
        /// Html 图片格式
        /// </summary>
        private readonly string _dataImgFormat = "data:image/{0};base64,{1}";

        /// <summary>
        /// 标题值
        /// </summary>
        private string _title = string.Empty;

        /// <summary>
        /// Compared with the Vertical name in ShowAddSignatureForm; OnInitialize overwrites this
        /// default, and a missing parameter makes it an empty string, which opens the form in the
        /// non-popup style.
        /// </summary>
        private string _signDirection = EnumStatus.MobileSignDirection.Horizontal.ToString();

        /// <summary>
        /// 是否使用移动手写签名
        /// </summary>
        private bool _isMobileEsignature;

        /// <summary>
        /// 用户设置的移动签名
        /// </summary>
        private byte[] _mobileEsignature;

        /// <summary>
        /// 初始化事件
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            // A missing flag converts to false and missing bytes cast to null, so the page then
            // falls back to the stored signet path in AfterBindData.
            base.OnInitialize(e);
            _title = Convert.ToString(e.Paramter.GetCustomParameter("title"));
            _isMobileEsignature = Convert.ToBoolean(e.Paramter.GetCustomParameter("isMobileEsignature"));
            _mobileEsignature = (byte[])e.Paramter.GetCustomParameter("mobileEsignature");
            _signDirection = Convert.ToString(e.Paramter.GetCustomParameter("SignDirection"));
            // The template is loaded during initialization so the client page and its JS method
            // exist before AfterBindData renders a signature.
            LoadHtmlTemplate();
        }

        /// <summary>
        /// 绑定数据之后事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);
            // A missing title control returns from the whole method, so neither signature loading
            // nor layout visibility below runs in that case.
            if (!_title.IsNullOrEmptyOrWhiteSpace())
            {
                var control = View.GetControl(FTITLELABLEKEY);
                if (control == null)
                {
                    return;
                }
                control.SetValue(_title);
            }

            // In this mode the passed bytes are shown but never compared with _OldSignatureStr, so
            // _OldSignatureStr stays null.
            if (_isMobileEsignature)//本次电子签名是否为用户设置的移动手写签名
            {
                _signatureStr = _mobileEsignature != null ? Convert.ToBase64String(_mobileEsignature) : string.Empty;
                // The placeholder path only needs to be non-empty for the parent; it has no dot,
                // so ShowSignatureInPage falls back to the jpg suffix.
                _signaturePath = _mobileEsignature != null ? "mobileEsignature" : string.Empty;//路径不为空即可
                if (!_signatureStr.IsNullOrEmptyOrWhiteSpace())
                {
                    ShowSignatureInPage(_signatureStr);
                }
                SetSignatureLayoutShow();
                // The operation tips label is hidden only in mobile-signature mode.
                View.GetControl(FTIPSLABLEKEY).Visible = false;
                return;
            }

            // _OldSignatureStr is set only here; UpdateSignetImage compares against it to skip
            // saving an unchanged signature.
            var signetImage = UserServiceHelper.GetSignetImage(Context, Context.UserId);
            if (signetImage != null)
            {
                var signet = signetImage["FSIGNET"] as byte[];
                if (signet != null)
                {
                    _signatureStr = Convert.ToBase64String(signet);
                    _OldSignatureStr = _signatureStr;
                }
                // The stored path also supplies the image suffix used by ShowSignatureInPage.
                _signaturePath = Convert.ToString(signetImage["FSIGNETPATH"]);
                if (!_signatureStr.IsNullOrEmptyOrWhiteSpace())
                {
                    ShowSignatureInPage(_signatureStr);
                }
            }
            SetSignatureLayoutShow();
        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);
            switch (e.Key)
            {
                // Change and add share one form; its result arrives in AddSignatureCallBack.
                case "FCHANGEBUTTON":
                case "FADDBUTTON":
                    ShowAddSignatureForm();
                    break;
                case "FMCANCEL":
                    // Cancel restores the passed signature so the parent gets the original value
                    // rather than an edited one.
                    if (_isMobileEsignature)//本次电子签名是否为用户设置的移动手写签名
                    {
                        _signatureStr = _mobileEsignature != null ? Convert.ToBase64String(_mobileEsignature) : string.Empty;
                        _signaturePath = _mobileEsignature != null ? "mobileEsignature" : string.Empty;//路径不为空即可
                    }
                    CloseSignatureForm();
                    break;
                case "FMSAVE":
                    UpdateSignetImage();
                    break;
                case "FDELBUTTON":
                    // Deletion happens only after the Yes answer, in IsDelSignatureCallBack.
                    View.ShowMessage(ResManager.LoadKDString("确定要删除电子签名吗？", "00215424030037506", SubSystemType.MOB), MessageBoxOptions.YesNo, IsDelSignatureCallBack);
                    break;
            }
        }

        /// <summary>
        /// 加载Html模板
        /// </summary>
        protected virtual void LoadHtmlTemplate()
        {
            // The page class and the menu class let the template's styles apply to this page.
            View.SetActivePageClassName("kd-mob-handwritten-sign");
            this.View.SetControlCustomProperty(FTABMENUFIELDKEY, "className", "kd-mob-xwf-bottom-menu-wrap");
            this.View.AddHtmlFragments("../mobile/template/mob/mob_handwrittenSign.html", "");
        }

        /// <summary>
        /// 显示添加签名表单
        /// </summary>
        protected virtual void ShowAddSignatureForm()
        {
            var para = new MobileShowParameter();
            para.FormId = "MOB_AddHandwrittenSign";

            // The add form receives the same direction so it draws in the matching orientation.
            para.CustomParams["SignDirection"] = _signDirection.ToString();
            // A vertical signature opens as a popup anchored to this page, sized from the add
            // form's own metadata.
            if (_signDirection == EnumStatus.MobileSignDirection.Vertical.ToString())
            {
                para.OpenStyle.ShowType = ShowType.Popup;
                para.ParentPageId = View.PageId;
                para.OffsetStyle = "b";

                // Size comes from the "_Bill" appearance of the first layout, with the height cut
                // to 55 percent, e.g. a height of 800 gives a popup height of 440; without that
                // appearance no size is set.
                FormMetadata formMetaData = FormMetaDataCache.GetCachedFormMetaData(Context, para.FormId);//获取元数据
                List<LayoutInfo> layoutInfos = formMetaData.GetLayoutInfos();
                if (layoutInfos != null && layoutInfos.Count > 0)
                {
                    LayoutInfo layoutInfo = layoutInfos.FirstOrDefault();
                    Appearance appearance = layoutInfo.Appearances.FirstOrDefault(x => x.Key == "_Bill");
                    if (appearance != null)
                    {
                        para.Width = (int)appearance.Width;
                        para.Height = Convert.ToInt32((int)appearance.Height * 0.55);
                    }
                }
            }

            View.ShowForm(para, AddSignatureCallBack);
        }

        /// <summary>
        /// 添加签名回调函数
        /// </summary>
        /// <param name="formResult">返回结果</param>
        protected virtual void AddSignatureCallBack(FormResult formResult)
        {
            // A null result means the form closed without a signature, so nothing changes.
            if (formResult == null || formResult.ReturnData == null)
            {
                return;
            }

            var result = Convert.ToString(formResult.ReturnData);
            var sb = new StringBuilder();
            string imgData;
            // For a data URL such as "data:image/png;base64,AAAA", the comma is at index 21, so
            // startNum is 22; the 22-character prefix goes into sb and "AAAA" becomes imgData.
            if (ImageUtil.IsHtmlBase64Image(result))
            {
                var startNum = result.IndexOf(",") + 1;
                var length = result.Length - startNum;
                // startNum > 0 requires a comma, and length > 0 requires data after it; otherwise
                // the whole string is treated as the payload.
                if (length > 0 && startNum > 0 && startNum + length <= result.Length)
                {
                    //截取文件
                    imgData = result.SubStr(startNum, length);
                    //文件内容前缀
                    var prex = result.SubStr(0, startNum);
                    sb.Append(prex);
                }
                else
                {
                    imgData = result;
                }

            }
            else
            {
                imgData = result;
            }
            //压缩图片，拼接
            _signatureStr = ImageUtil.CompressImage(imgData, 400, 0, CompressImageType.Auto, 70, 32);
            sb.Append(_signatureStr);
            // The layouts are refreshed before rendering so the signature area is visible; sb
            // re-adds the prefix for display only.
            SetSignatureLayoutShow(true);
            ShowSignatureInPage(sb.ToString());
            // Saving runs at once, so a new signature is persisted and the page closes without a
            // separate save click.
            UpdateSignetImage();
        }

        /// <summary>
        /// 关闭添加签名窗口
        /// </summary>
        protected virtual void CloseSignatureForm()
        {
            //在移动链接中查看时，签名菜单显示后，点击返回会有这个问题出现，所以加这个加个判断
            if (View.ParentFormView != null)
            {
                // Both values go back to the caller; this is skipped when there is no parent view,
                // and the page still closes.
                var returnInfo = new JSONObject();
                returnInfo["signature"] = _signatureStr;
                returnInfo["signaturePath"] = _signaturePath;
                View.ReturnToParentWindow(returnInfo);
            }

            //关闭单据页，并回调关闭当前页
            View.Close();
        }

        /// <summary>
        /// 将签名内容显示到页面上
        /// </summary>
        /// <param name="signatureStr"></param>
        protected virtual void ShowSignatureInPage(string signatureStr)
        {
            // Strings that are already data URLs pass through; raw Base64 is wrapped using a
            // suffix taken from _signaturePath.
            string fileContent;
            if (ImageUtil.IsHtmlBase64Image(signatureStr))
            {
                fileContent = signatureStr;
            }
            else
            {
                string suffix = null;
                //获取后缀
                if (!_signaturePath.IsNullOrEmptyOrWhiteSpace() && _signaturePath.LastIndexOf(".") >= 0)
                {
                    // For "sign/abc.png", startNum is the index after the last dot and the suffix
                    // becomes "png"; a trailing dot gives length 0 and falls back to jpg.
                    var startNum = _signaturePath.LastIndexOf(".") + 1;
                    var length = _signaturePath.Length - startNum;
                    if (startNum > 0 && length > 0 && startNum + length <= _signaturePath.Length)
                    {
                        suffix = _signaturePath.SubStr(startNum, length);
                    }
                }
                if (suffix.IsNullOrEmptyOrWhiteSpace())
                {
                    suffix = "jpg";
                }
                fileContent = string.Format(_dataImgFormat, suffix, signatureStr);
            }
            var jsonObject = new JSONObject();
            jsonObject["kdid"] = "FSIGNIMGLAYOUT";
            jsonObject["signature"] = fileContent;
            // The client JS method draws the image into the FSIGNIMGLAYOUT element.
            View.InvokeMobileClientJsMethod("mob_handwrittenSign.showSignature", jsonObject);
        }

        /// <summary>
        /// 更新签名
        /// </summary>
        protected virtual void UpdateSignetImage()
        {
            // In mobile-signature mode nothing is stored; the placeholder path is set only when a
            // signature exists, and the value is returned to the parent.
            if (_isMobileEsignature)//本次电子签名是否为用户设置的移动手写签名 若为移动手写签名不用处理第一次电子签名设置的签名,返回签名信息即可
            {
                _signaturePath = !_signatureStr.IsNullOrEmptyOrWhiteSpace() ? "mobileEsignature" : string.Empty;//路径不为空即可
                CloseSignatureForm();
                return;
            }

            // An unchanged signature skips storage and logging. This includes deleting when there
            // was none, since null equals null.
            if (_OldSignatureStr==_signatureStr)
            {
                CloseSignatureForm();
                return;
            }

            //数据库保存压缩后的signet图片
            byte[] sign = null;
            // An empty signature leaves sign null, and that null is passed to both service calls
            // for a deletion.
            if (!_signatureStr.IsNullOrEmptyOrWhiteSpace())
            {
                sign = _signatureStr.IsNullOrEmptyOrWhiteSpace() ? null : Convert.FromBase64String(_signatureStr);
                //保存数据库图片压缩到50k体积
                sign = ImageUtil.CompressImage(sign, 0, 0, CompressImageType.Auto, 90, 50, true, false);
            }

            // The saved file path is returned and then stored with the image, so the suffix is
            // kept for later display.
            _signaturePath = UserServiceHelper.SaveSignetToTempFilePath(Context, Context.UserId, sign, _signaturePath);
            UserServiceHelper.UpdateSignetImage(Context, Context.UserId, sign, _signaturePath);
            // The log runs before _OldSignatureStr is updated because it uses the old value to
            // choose between add and replace.
            WriteSignatureLog();
            _OldSignatureStr = _signatureStr;
            CloseSignatureForm();
        }

        /// <summary>
        /// The action is derived from the two values: an empty new value logs a delete, an empty
        /// old value logs an add, and anything else logs a replace.
        /// </summary>
        private void WriteSignatureLog()
        {
            // Failures are caught and written to the error log so that a logging error does not
            // stop the save and close sequence.
            try
            {
                string action;
                if (_signatureStr.IsNullOrEmptyOrWhiteSpace())
                {
                    action = ResManager.LoadKDString("删除", "00215424030037507", SubSystemType.MOB);
                }
                else if (_OldSignatureStr.IsNullOrEmptyOrWhiteSpace())
                {
                    action = ResManager.LoadKDString("添加", "00215424030037508", SubSystemType.MOB);
                }
                else
                {
                    action = ResManager.LoadKDString("替换", "00215424030037509", SubSystemType.MOB);
                }
                LogObject logObject = new LogObject();
                var businessInfo = View.BillBusinessInfo.GetForm();
                logObject.Description = string.Format("{0} {1}", businessInfo.Name, action);
                logObject.Environment = OperatingEnvironment.Mobile;
                logObject.ObjectTypeId = businessInfo.Id;
                logObject.OperateName = ResManager.LoadKDString("保存", "00215424030037505", SubSystemType.MOB);
                // The user id is the logged key, because the signature belongs to the current
                // user.
                logObject.pkValue = Convert.ToString(Context.UserId);
                logObject.SubSystemId = businessInfo.SubsysId;
                LogServiceHelper.WriteLog(Context, logObject);
            }
            catch (Exception e)
            {
                Logger.Error("BOS MOBILE", e.Message, e);
            }

        }

        /// <summary>
        /// 是否删除签名的回调
        /// </summary>
        /// <param name="result">对话框结果</param>
        protected virtual void IsDelSignatureCallBack(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                //确定删除
                _signatureStr = null;
                SetSignatureLayoutShow(true);
                UpdateSignetImage();
            }
        }

        /// <summary>
        /// 根据签名的有无，来设置签名是否需要显示及添加签名是否需要显示
        /// </summary>
        /// <param name="updateView">是否需要刷新界面</param>
        protected virtual void SetSignatureLayoutShow(bool updateView = false)
        {
            // Exactly one of the two layouts is visible: the signature layout when a value exists,
            // otherwise the add layout.
            var addSignatureLayoutVisible = _signatureStr.IsNullOrEmptyOrWhiteSpace();

            View.GetControl(FSIGNFLOWLAYOUTKEY).Visible = !addSignatureLayoutVisible;
            View.GetControl(FADDFLOWLAYOUTKEY).Visible = addSignatureLayoutVisible;

            // AfterBindData calls this without refreshing; callbacks pass true because the view is
            // already rendered and needs the layouts pushed again.
            if (!updateView)
            {
                return;
            }
            View.UpdateView(FSIGNFLOWLAYOUTKEY);
            View.UpdateView(FADDFLOWLAYOUTKEY);
        }
    }
}
