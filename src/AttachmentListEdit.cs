/*
 * Lists, uploads, downloads and queues for deletion the attachments of the bill shown by the
 * parent view, either on the bill header or on one entry row. OnInitialize works out the owning
 * bill, entry and table, then loads the matching BOS_Attachment records once into _attachments.
 * AfterBindData splits those records between an image upload control and a file list. Saving is
 * chained: the save button starts the image batch upload, its callback starts the file batch, and
 * the file callback deletes the ids that MobileDeleteFile queued in _delIds. The counters
 * _noPermissionFileCount, _imgCount and _fileCount feed the count fields written to the owning
 * table and the result returned to the parent on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Web;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.Bill;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.FormatConditionElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FileServer.ProxyService;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.Core;
using Kingdee.BOS.FileServer.Core.Object.Enum;
using Kingdee.BOS.FileServer.Core.Utils;
using Kingdee.BOS.ServiceHelper.FileServer;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Orm.QueryOption;
using File = System.IO.File;
using AttachmentFile = Kingdee.BOS.Mobile.Metadata.ControlDataEntity.File;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// One instance serves one opening of the attachment page, so every field below holds state for
    /// that single bill, or that single entry row, for the page's lifetime.
    /// </summary>
    [Description("移动附件管理列表插件")]
    public class AttachmentListEdit : AbstractMobilePlugin
    {
        #region 成员变量

        /// <summary>
        /// Toolbar menu keys. They double as keys into OperatePermItems and into the locked-menu
        /// items of the bill's attachment menu control info, so they must match those keys exactly.
        /// </summary>
        private const string OP_UPLOAD = "tbNew";
        private const string OP_DELETE = "tbbtnDel";
        private const string OP_DOWNLOAD = "tbbtnDownLoad";
        /// <summary>
        /// The trailing comma leaves an empty last entry, which the constructor drops with
        /// RemoveEmptyEntries. Extensions are stored with their leading dot because they are
        /// compared against the record's ExtName value.
        /// </summary>
        private const string C_IMAGE_EXTENSION = ".jpg,.jpeg,.bmp,.png,.gif,";

        /// <summary>
        /// Taken from the parent mobile view in OnInitialize and used for permission checks and
        /// entry primary key lookups. It stays null when the parent is not an IMobileBillView.
        /// </summary>
        private IBillView _listsrcview;
        private Form _listsrcform;
        private String _formId = string.Empty;
        private String _billNo = string.Empty;
        /// <summary>
        /// Primary key of the owning bill as text. It is the FINTERID value in the attachment
        /// filter and the id passed to permission checks.
        /// </summary>
        private String _interId = string.Empty;
        private String _entryKey = " ";//附件在分录中时，是附件所属的分录key，附件在头中时，该值为空格 " "
        private String _entryInterId = "-1";//附件所属分录行的Id，附件在头中时，该值为-1
        /// <summary>
        /// Filled once in the constructor from C_IMAGE_EXTENSION. LoadAttachments uses it to decide
        /// whether a record goes to the image control or the file list.
        /// </summary>
        private string[] _imgExt;

        /// <summary>
        /// Every attachment record this page can act on, loaded once in OnInitialize. Later lookups
        /// by id (delete, download, history cleanup) search only this array, so records saved
        /// during the current session are never in it.
        /// </summary>
        private DynamicObject[] _attachments;
        private List<DynamicObject> _images = new List<DynamicObject>();//图片类型的文件
        private List<DynamicObject> _files = new List<DynamicObject>();//其它类型的文件

        /// <summary>
        /// Holds the records removed from _attachments by the IsAllowDownLoad filter in
        /// OnInitialize. It is still added into every count reported back, so those records keep
        /// counting toward the bill's total.
        /// </summary>
        private int _noPermissionFileCount;//附件管理控件下无查看权限的文件数量
        /// <summary>
        /// Set from the loaded images in LoadAttachments, then raised by each successful image
        /// batch in AfterMobileUpload.
        /// </summary>
        private int _imgCount;//附件管理控件下有查看权限的图片数量
        /// <summary>
        /// Set from the loaded non-image files in LoadAttachments, then raised by each successful
        /// file batch in AfterMobileUpload.
        /// </summary>
        private int _fileCount;//附件管理控件下有查看权限的文件数量

        /// <summary>
        /// 添加附件失败的文件：格式 "file1,file2"
        /// </summary>
        private string _failedFiles = "";
        /// <summary>
        /// Row of the entry the page was opened for. OnInitialize overwrites it with 0 when the
        /// attachment belongs to the header.
        /// </summary>
        private int _rowIndex = -1;
        /// <summary>
        /// Read once in the constructor. Delete buttons on rows are offered only when this is true;
        /// see InitControl.
        /// </summary>
        private bool _isNewClient = false;
        private bool _isSave = false;//保存是否已完成（标记删除的附件已删除）
        /// <summary>
        /// Set by SetIsDifferentOrg when the parent record's create and use organisations differ.
        /// CheckAttachmentOrgDifferent then refuses deletion of records owned by another record id.
        /// </summary>
        private bool _isDifferentOrg = false;
        /// <summary>
        /// Ids queued by MobileDeleteFile. They are deleted only in DeleteHistoryFiles, once a save
        /// finishes with no failed file. Before that they are subtracted from counts only when
        /// _isSave is true.
        /// </summary>
        private List<Object> _delIds;

        /// <summary>
        /// 公提供界面根据实体下字段 AttBillCount 数量控制菜单显示
        /// </summary>
        private List<string> _attachmentCountFieldKeys = new List<string>();

        /// <summary>
        /// 附件所属单据对应的表名
        /// 单据头的FBILLTYPE，单据体保存的是单据头的FBILLTYPE，单据体特有的数据保存在FENTRYKEY
        /// </summary>
        private string _billTabName = "";

        /// <summary>
        /// 附件所属表的主键字段名
        /// </summary>
        private string _pkFieldName = "";

        /// <summary>
        /// 附件所属数据的主键值
        /// </summary>
        private string _pkValue = "";

        /// <summary>
        /// Localised format text with one {0} placeholder for a count. Built in OnInitialize, and
        /// passed to client actions so the client can redraw the same tip.
        /// </summary>
        private string _fileNumTip = "";
        private bool _isCheckFilePermission = false;

        /// <summary>
        /// These default to true and are recomputed in InitControl. Anything that reads them before
        /// AfterBindData sees the defaults.
        /// </summary>
        private bool _isCanDelete = true;
        private bool _isCanUpload = true;

        /// <summary>
        /// 操作权限点ID
        /// 菜单KEY 对应 操作权限ID
        /// </summary>
        private Dictionary<string, string> _operatePermItems;

        /// <summary>
        /// 操作权限点ID
        /// </summary>
        public Dictionary<string, string> OperatePermItems
        {
            // The three entries are written again on every read, so the permission ids always
            // match the constants even if a caller changed the returned dictionary.
            get
            {
                if (_operatePermItems == null)
                {
                    _operatePermItems = new Dictionary<string, string>();
                }
                // These permission ids are passed unchanged to FuncPermissionAuth through
                // CheckFuncPermission.
                _operatePermItems[OP_UPLOAD] = "fc118492fd6945bba5d6b9aad1532828";
                _operatePermItems[OP_DELETE] = "5f5c7f803026e2";
                _operatePermItems[OP_DOWNLOAD] = "545c2a34761373";
                return _operatePermItems;
            }
        }

        private BusinessEntity.BillGlobalParam.BillGlobalParameter _globalParameter;
        BusinessEntity.BillGlobalParam.BillGlobalParameter GlobalParameter
        {
            // Loaded lazily for the parent bill's form id. When the service returns nothing, the
            // field stays null, the load is retried on the next read, and callers must handle
            // null.
            get
            {
                if (_globalParameter == null)
                {
                    var parameters = SystemParameterServiceHelper.LoadBillGlobalParameter(Context, new string[] { this.View.ParentFormView.BillBusinessInfo.GetForm().Id });

                    if (parameters != null && parameters.Any())
                    {
                        // Only the first returned parameter set is used, because only one form id
                        // is requested.
                        _globalParameter = new BusinessEntity.BillGlobalParam.BillGlobalParameter(parameters[0]);
                    }
                }

                return _globalParameter;
            }
        }

        #endregion 成员变量

        #region 构造函数
        public AttachmentListEdit()
        {
            // IsNewClient is read once per instance, so a client switch during the page's life is
            // not picked up.
            _isNewClient = MobileServiceHelper.IsNewClient();
            _imgExt = C_IMAGE_EXTENSION.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion 构造函数

        #region 插件事件
        /// <summary>
        /// Works out which record owns the attachments (header or entry row), the table and key
        /// that UpdateAttachmentCount writes to, and which count fields exist. It then loads the
        /// attachment records. It returns early, loading nothing, when the parent is not a mobile
        /// bill view. In that case _attachments stays null.
        /// </summary>
        public override void OnInitialize(InitializeEventArgs e)
        {
            var listsrc = this.View.ParentFormView as IMobileBillView;
            if (listsrc == null) return;

            _listsrcview = listsrc.BillView;
            _listsrcform = _listsrcview.BusinessInfo.GetForm();
            _formId = _listsrcform.Id;

            Field billNoField = _listsrcview.BillBusinessInfo.GetBillNoField();
            // The bill number is copied onto each new attachment record in AfterMobileUpload.
            _billNo = Convert.ToString(listsrc.BillModel.GetValue(billNoField.Key));
            _interId = Convert.ToString(listsrc.BillModel.GetPKValue());

            // 增加附件真实用量控制
            _rowIndex = Convert.ToInt32(View.OpenParameter.GetCustomParameter("RowIndex"));
            // When these custom parameters are missing, Convert turns null into 0 and an empty
            // string. The entry branch below needs RowIndex not -1 and a non-blank EntryKey, so
            // missing parameters fall through to the header branch.
            _entryKey = Convert.ToString(View.OpenParameter.GetCustomParameter("EntryKey"));
            //附件控件移动到单据体后，单据体支持多选，会传递多行ID，基础资料的单据体返回特殊处理
            _attachmentCountFieldKeys.Clear();
            if (_rowIndex != -1 && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(_entryKey))
            {
                // The parent's layout names a mobile proxy entry. Its source entry key is what the
                // business info and the stored attachment records use, so _entryKey is replaced
                // with it before the lookups below.
                var entityAppr = View.ParentFormView.LayoutInfo.GetEntityAppearance(_entryKey) as MobileProxyEntryEntityAppearance;
                _entryKey = entityAppr.SourceEntryEntityAppearance.Key;
                // The entry row's primary key becomes both FENTRYINTERID in the filter and the key
                // value for the count update.
                _entryInterId = Convert.ToString(_listsrcview.Model.GetEntryPKValue(_entryKey, _rowIndex));

                var entity = _listsrcview.BusinessInfo.GetEntity(_entryKey);
                _billTabName = entity.TableName;
                _pkFieldName = entity.EntryPkFieldName;
                _pkValue = _entryInterId;

                // 公提供界面根据实体下字段 AttBillCount 数量控制菜单显示
                foreach (var field in entity.Fields)
                {
                    // Every AttachmentCountField on this entry is collected so
                    // UpdateAttachmentCount can set all of them to the same total.
                    if (field is AttachmentCountField)
                    {
                        _attachmentCountFieldKeys.Add(field.Key);
                    }
                }
            }
            else
            {
                //表头字段没有对应的分录ID，取该单据体下首个分录
                _entryKey = " ";
                // Header attachments are stored with entry key " " and entry id "-1". These values
                // must match exactly, or the filter finds none of them.
                _entryInterId = "-1";
                _rowIndex = 0;
                // For the header, the count update targets the bill row itself, keyed by the bill
                // id.
                _pkValue = _interId;

                foreach (var entity in _listsrcview.BusinessInfo.Entrys)
                {
                    // The first entity of type Entity supplies the table name and primary key
                    // field. Only its count fields are gathered, and the loop stops there.
                    if (entity.EntityType == EntityType.Entity)
                    {
                        // 公提供界面根据实体下字段 AttBillCount 数量控制菜单显示
                        foreach (var field in entity.Fields)
                        {
                            if (field is AttachmentCountField)
                            {
                                _attachmentCountFieldKeys.Add(field.Key);
                            }
                        }

                        _billTabName = entity.TableName;
                        _pkFieldName = entity.EntryPkFieldName;
                        break;
                    }
                }
            }
            //附件是保存到FBILLTYPE + FINTERID唯一对应单据的头上的，为了在单据体上展示附件，所以添加FENTRYKEY和FENTRYINTERID
            string otherWhere = "";
            // The download permission also decides whether attachments are visible at all, as the
            // two checks below show.
            var hasViewPermission = this.CheckFuncPermission(OP_DOWNLOAD);
            _isCheckFilePermission = MobileServiceHelper.IsCheckMobAttachmentPermission(this.Context);
            if (_isCheckFilePermission && !hasViewPermission)//基础资料启用文件查看功控，并且没有权限，则不加载附件
            {
                // Appending an always-false condition keeps the query valid but returns no rows.
                // The page then opens empty and every counter starts at zero.
                otherWhere = " AND 1=2 ";
            }

            string filter = string.Format("FBILLTYPE = '{0}' AND FINTERID = '{1}' AND FENTRYKEY='{2}' AND FENTRYINTERID='{3}' {4}",
                                        _formId,
                                        _interId, _entryKey, _entryInterId, otherWhere);
            //基础资料多组织附件冗余存储
            if (_listsrcform.IsBaseDataTypeControl)
            {
                // Base data records are reloaded so the master id can be read. Attachments stored
                // against the master record are then listed alongside those stored against this
                // record.
                var dyn = BusinessDataServiceHelper.LoadSingle(View.Context, _interId, _listsrcview.BillBusinessInfo.GetDynamicObjectType());
                filter = string.Format("FBILLTYPE='{0}' and FINTERID in ('{1}','{2}') and FENTRYKEY='{3}' and FENTRYINTERID='{4}'  {5}",
                  _formId,
                  _interId,
                  dyn[_listsrcform.MasterIdDynamicProperty.Name],
                  _entryKey, _entryInterId, otherWhere);
            }

            // Each of the three filter variants constrains FBILLTYPE, FINTERID, FENTRYKEY and
            // FENTRYINTERID together.
            var oql = OQLFilter.CreateHeadEntityFilter(filter);
            _attachments = BusinessDataServiceHelper.Load(Context, "BOS_Attachment", null, oql);

            //公有云附件权限特殊处理一下，增加一个附件编辑按钮，编辑中无权限看的附件也强制显示出来
            if (_isCheckFilePermission)
            {
                if (hasViewPermission)
                {
                    // Records without an IsAllowDownLoad property are kept. Records whose value
                    // parses as true are counted in _noPermissionFileCount and dropped. Anything
                    // else, including unparsable values, parses to false and is kept. Example:
                    // with 5 records of which 2 are true, 3 remain and the counter is 2.
                    _attachments = _attachments.Where(item =>
                     {
                         bool isAllowDownLoad;
                         object allowDownload;
                         if (!item.TryGetValue("IsAllowDownLoad", out allowDownload)) {
                             return true;
                         }
                         bool.TryParse(Convert.ToString(allowDownload), out isAllowDownLoad);
                         if (isAllowDownLoad)
                         {
                             _noPermissionFileCount++;
                         }
                         return !isAllowDownLoad;
                     }).ToArray();
                }
            }

            // Created here instead of at declaration, so it stays null when OnInitialize returns
            // early. DeleteHistoryFiles checks for that.
            _delIds = new List<object>();
            _fileNumTip = ResManager.LoadKDString("已添加{0}个", "0025534000005016", SubSystemType.MOB);
            SetIsDifferentOrg(listsrc);
        }

        public override void AfterBindData(EventArgs e)
        {
            // Permissions must be resolved first, because LoadAttachments uses _isCanDelete to set
            // each file's IsEdit flag and each row's delete button.
            InitControl();
            //加载数据显示到视图上
            LoadAttachments();
        }

        public override void EntityRowDoubleClick(EntityRowClickEventArgs e)
        {
            // The list reports 1-based rows. The minus one matches the 0-based index that
            // GetEntityDataObject expects, and the Row + 1 used for format conditions in
            // LoadAttachments.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FEntityFilesList"))
            {
                DownloadFileByRowIndex(e.Row - 1);
            }
        }

        /// <summary>
        /// 移动后台上传功能回调
        /// </summary>
        /// <param name="e"></param>
        public override void AfterMobileUpload(MobileUploadEventArgs e)
        {
            // Runs once per control after the client's batch upload. It turns each new, successful
            // temp file into a BOS_Attachment record and saves them together. The image control's
            // callback starts the file control's batch, and only the file control's callback
            // finishes the save and closes the page.
            string tempFilePath = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
            var formMeta = (FormMetadata)MetaDataServiceHelper.Load(Context, "BOS_Attachment", true);
            var dynObjType = formMeta.BusinessInfo.GetDynamicObjectType();
            // 0 means the bytes are stored in the attachment record itself, with a thumbnail. Any
            // other value means the bytes go to the file service and only the returned FileId is
            // stored.
            int fileStorgaeType = FileServerHelper.GetFileStorgaeType(Context);

            List<DynamicObject> saveDynList = new List<DynamicObject>();
            var errMsg = "";
            JSONObject successfulFiles = new JSONObject();

            for (int i = 0; i < e.FileNameArray.Count; i++)
            {
                var item = e.FileNameArray[i];
                // Entries that are not new files were already in the control and are skipped. Each
                // failed entry adds its original name to _failedFiles, which decides whether the
                // save completes.
                if (item.isNewFile)
                {
                    if (!item.IsSuccess)
                    {
                        // The trailing comma is trimmed before the names are shown in the error
                        // message.
                        _failedFiles += item.OldName + ",";
                        continue;
                    }

                    string fullName = Path.Combine(tempFilePath, item.FileName);
                    if (!File.Exists(fullName))
                    {
                        _failedFiles += item.OldName + ",";
                        continue;
                    }
                    byte[] buffArr = File.ReadAllBytes(fullName);
                    var tempDyn = new DynamicObject(dynObjType);
                    if (fileStorgaeType != 0)
                    {
                        // A failed file-service upload skips the record, so nothing is saved for
                        // that file. The service's message is appended to errMsg for the final
                        // error text.
                        var result = UploadAttachment(item.FileName, buffArr);
                        if (!result.Success)
                        {
                            _failedFiles += item.OldName + ",";
                            errMsg += item.OldName + " - " + result.Message + " ";
                            continue;
                        }
                        tempDyn["FileId"] = result.FileId;
                    }
                    else
                    {
                        // A missing or failed thumbnail leaves ThumbnailId unset and does not fail
                        // the upload.
                        var thumbnailId = ConvertNail(fullName);
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(thumbnailId))
                        {
                            tempDyn["ThumbnailId"] = thumbnailId;
                        }
                        tempDyn["Attachment"] = buffArr;
                    }
                    // These keys must match the filter built in OnInitialize, or the new record
                    // will not appear the next time the page opens.
                    tempDyn["BillType"] = _formId;
                    tempDyn["BillNo"] = _billNo;
                    tempDyn["InterID"] = _interId;
                    tempDyn["EntryKey"] = _entryKey;
                    tempDyn["EntryInterID"] = _entryInterId;
                    tempDyn["FBillStatus"] = "A";
                    tempDyn["AttachmentName"] = item.OldName;
                    // Size is stored in KB rounded to two places. Example: 1536 bytes gives 1.5,
                    // and DownloadFile multiplies it back to 1536 for the download URL.
                    tempDyn["AttachmentSize"] = Math.Round(buffArr.Length / 1024.0, 2);
                    tempDyn["CreateMen_Id"] = Convert.ToInt32(this.Context.UserId);
                    tempDyn["CreateMen"] = GetUser(this.Context.UserId.ToString());
                    tempDyn["CreateTime"] = TimeServiceHelper.GetSystemDateTime(this.Context);
                    tempDyn["ExtName"] = Path.GetExtension(item.OldName);
                    tempDyn["FileStorage"] = fileStorgaeType.ToString();
                    tempDyn["IsAllowDownLoad"] = 0;

                    saveDynList.Add(tempDyn);
                    // Keyed by the client-side file id. The client uses this map from the
                    // successUploadFiles property to tell which files were stored.
                    successfulFiles.Add(item.FileId, item.OldName);

                }
            }

            if (!ListUtils.IsEmpty(saveDynList))
            {
                // All records from one batch are saved in one call, and only when at least one
                // file succeeded.
                BusinessDataServiceHelper.Save(Context, saveDynList.ToArray());
            }
            View.GetControl(e.Key).SetCustomPropertyValue("successUploadFiles", successfulFiles.ToJSONString());
            // This is an exact, case-sensitive comparison with the image control's key. Any other
            // key is treated as the file batch that finishes the save.
            if (e.Key == "FATTADDIMAGECTRL")
            {
                // Starts the second half of the save chain. Its callback returns to this method
                // with the file control's key.
                this.View.GetControl<FileUploadControl>("FATTADDFILECTRL").UploadFieldBatch();

                _imgCount += successfulFiles.Count;
                View.GetControl("FLabImageNum").SetCustomPropertyValue("value", string.Format(_fileNumTip, _imgCount));
                View.UpdateView("FLabImageNum");
            }
            else
            {
                // The save completes only when neither batch reported a failure. _failedFiles is
                // cleared only by the save button, so failures from the image batch also block
                // completion here.
                if (_failedFiles == "")
                {
                    // Queued deletions are carried out only at this point, after both batches
                    // succeeded. Once _isSave is true, later counts subtract the deleted ids.
                    DeleteHistoryFiles();
                    _isSave = true;

                    this.View.ShowMessage(ResManager.LoadKDString("保存成功!", "0021179030027432", SubSystemType.MOB),
                            MessageBoxOptions.OK, (a) =>
                            {
                                View.Close();
                            });
                }
                else
                {
                    // Failed files stay in the controls and the page stays open, so the user can
                    // retry. The queued deletions are not performed.
                    _failedFiles = _failedFiles.TrimEnd(new char[] { ',' });
                    string Msg = string.Format(ResManager.LoadKDString("上传附件：{0} 失败, {1}。", "0025534000008301", SubSystemType.MOB), _failedFiles, errMsg);
                    // Drops a comma that sits directly before the closing full stop of the
                    // formatted message.
                    Msg = Msg.Replace(",。", "。");
                    View.ShowErrMessage(Msg);
                }

                // Raised even when some files failed, because the successful ones were already
                // saved.
                _fileCount += successfulFiles.Count;
                View.GetControl("FLabFileNum").SetCustomPropertyValue("value", string.Format(_fileNumTip, _fileCount));
                View.UpdateView("FLabFileNum");
            }

            // 刷新附件数量
            UpdateAttachmentCount(_noPermissionFileCount + _imgCount + _fileCount - (_isSave ? _delIds.Count : 0));
        }

        /// <summary>
        /// Only queues deletions. The records stay stored until a later save succeeds in
        /// DeleteHistoryFiles. Ids not found in _attachments, such as files added in this session,
        /// are not queued.
        /// </summary>
        public override void MobileDeleteFile(MobileDeleteFileEventArgs e)
        {
            foreach (var file in e.FileNameArray)
            {
                DynamicObject dyn = _attachments.FirstOrDefault(att => att["Id"].ToString().Equals(file.FileID));
                if (dyn != null)
                {
                    // The first refused file stops the loop. Ids queued before it stay queued, and
                    // the files after it are not processed in this event.
                    if (CheckDelMakerIsDifferent(dyn))
                    {
                        View.ShowErrMessage(ResManager.LoadKDString("删除失败，附件上传人与删除人不一致", "0025534030041046", SubSystemType.MOB), string.Format("文件名：{0}", dyn["AttachmentName"]));
                        break;
                    }
                    else if (CheckAttachmentOrgDifferent(dyn))
                    {
                        View.ShowErrMessage(ResManager.LoadKDString("附件删除失败，该附件为基础资料分配所得，不允许在使用组织中删除，请到创建组织中删除。", "0025534030041047", SubSystemType.MOB), string.Format("文件名：{0}", dyn["AttachmentName"]));
                        break;
                    }
                    _delIds.Add(file.FileID);
                }
            }

            // The key comparison ignores case, so either spelling of the image control's key picks
            // the image tip label. Any other key picks the file tip.
            UpdateFileCountTip(e.Key, StringUtils.EqualsIgnoreCase(e.Key, "FAttAddImageCtrl") ? "FLabImageNum" : "FLabFileNum");
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // For row actions, MenuKey carries the row index, and DeleteFileByRowIndex and
            // DownloadFileByRowIndex both take it as is.
            var currRow = Convert.ToInt32(e.MenuKey);
            if (StringUtils.EqualsIgnoreCase(e.Key, "FDeleteFile"))
            {
                DeleteFileByRowIndex(currRow);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FSave"))
            {
                // Clearing here lets the chained upload callbacks decide success only from this
                // save attempt.
                _failedFiles = "";
                // Only the image batch is started here. AfterMobileUpload starts the file batch
                // when the image batch returns.
                this.View.GetControl<FileUploadControl>("FAttAddImageCtrl").UploadFieldBatch();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FClose"))
            {
                View.Close();
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FImg"))
            {
                var rowIndex = Convert.ToInt32(e.MenuKey);
                DownloadFileByRowIndex(rowIndex);
            }
        }

        public override void BeforeClosed(BeforeClosedEventArgs e)
        {
            // Unless a save deleted them, the marked files are still stored, so the count handed
            // back to the parent ignores them.
            int delCount = _isSave ? _delIds.Count : 0;
            FormResult result = new FormResult(_noPermissionFileCount + _imgCount + _fileCount - delCount);
            View.ReturnToParentWindow(result);
        }
        #endregion 插件事件

        #region 内部方法
        // 移动附件上传到FileCenter
        private FileUploadResult UploadAttachment(string fileName, byte[] dataBuff)
        {
            // Sends the buffer to the file service in pieces of at most 3 MB. It passes back the
            // FileId from each reply so later pieces join the same file, and flags the final piece
            // with Last.
            UpDownloadService upDownloadService = new UpDownloadService();

            int beginIndex = 0;
            int chunkLength = 0;
            string fileId = null;

            byte[] chunk = null;

            while (beginIndex < dataBuff.Length)
            {
                // 大于3M则分片传输
                int maxLength = 3 * 1024 * 1024;
                // Example: a 7,340,032-byte buffer goes as 3,145,728, 3,145,728 and 1,048,576
                // bytes. Last is true only on the third piece. An empty buffer skips the loop and
                // returns success with a null FileId.
                chunkLength = dataBuff.Length - beginIndex >= maxLength ? maxLength : dataBuff.Length - beginIndex;
                chunk = new byte[chunkLength];
                Array.Copy(dataBuff, beginIndex, chunk, 0, chunkLength);
                beginIndex += chunkLength;

                using (Stream stream = new MemoryStream(chunk))
                {
                    TFileInfo fileinfo = new TFileInfo()
                    {
                        FileId = fileId,
                        FileName = fileName,
                        CTX = Context,
                        Last = !(beginIndex < dataBuff.Length),
                        Stream = stream
                    };

                    var result = upDownloadService.UploadAttachment(fileinfo);
                    // The id is taken before the success check, so the first piece's reply sets
                    // the id that every later piece sends.
                    fileId = result.FileId;
                    if (!result.Success)
                    {
                        // A failed piece ends the upload at once, and the service's result,
                        // including its message, goes back to AfterMobileUpload.
                        return result;
                    }
                }
            }

            return new FileUploadResult() { Success = true, FileId = fileId };
        }

        /// <summary>
        /// 刷新附件数量
        /// </summary>
        /// <param name="count"></param>
        private void UpdateAttachmentCount(int count)
        {
            // Builds one assignment per collected count field. Example: keys FA and FB with count
            // 4 give " FA=4, FB=4" after the trailing comma is trimmed. No update runs when the
            // form has no count fields or no key value.
            var setValues = "";

            // 修改单据提示数量
            foreach (var fieldKey in _attachmentCountFieldKeys)
            {
                setValues += $" {fieldKey}={count},";
            }

            if (setValues != "")
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(_pkValue))
                {
                    setValues = setValues.TrimEnd(new[] { ',' });
                    // Table and column names come from entity metadata. Only the key value is
                    // passed as a parameter.
                    string sql = $"update {_billTabName} set {setValues} where {_pkFieldName} = @pkId";
                    List<SqlParam> parameters = new List<SqlParam>()
                    {
                        new SqlParam("@pkId", Kingdee.BOS.KDDbType.String, _pkValue),
                    };
                    DBServiceHelper.Execute(this.View.Context, sql, parameters);
                }
            }
        }

        /// <summary>
        /// 获取用户
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        private DynamicObject GetUser(string userID)
        {
            // Returns the first matching user record, or null if none matches. AfterMobileUpload
            // stores it as the creator object next to the numeric creator id.
            OQLFilter oql = OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID={0}", userID));
            return BusinessDataServiceHelper.Load(this.View.Context, "SEC_User", null, oql).FirstOrDefault();
        }

        /// <summary>
        /// 加载附件信息到控件上
        /// </summary>
        private void LoadAttachments()
        {
            // Fills the image control with image-type records and the file list with the rest. It
            // creates one list row per file, and builds a row-level format condition for the
            // delete button and the type icon.
            List<AttachmentFile> imgFiles = new List<AttachmentFile>();
            List<AttachmentFile> otherFiles = new List<AttachmentFile>();
            List<MobileFormatCondition> formatConditionList = new List<MobileFormatCondition>();

            foreach (var dyn in _attachments)
            {
                var file = new AttachmentFile()
                {
                    FileID = dyn["Id"].ToString(),
                    Name = dyn["AttachmentName"].ToString(),
                    Type = dyn["ExtName"].ToString(),
                    IsEdit = _isCanDelete
                };

                // The comparison ignores case, so ".JPG" counts as an image. Records with no
                // extension, or any other extension, go to the file list.
                if (_imgExt.Any(ext => StringUtils.EqualsIgnoreCase(ext, file.Type)))
                {
                    imgFiles.Add(file);
                    _images.Add(dyn);
                }
                else
                {
                    otherFiles.Add(file);
                    _files.Add(dyn);

                    // The current row count is the index of the row about to be created, so each
                    // file's values land on its own new row.
                    int rowIndex = this.Model.GetEntryRowCount("FEntityFilesList");
                    this.Model.CreateNewEntryRow("FEntityFilesList");

                    this.Model.SetValue("FId", dyn["Id"], rowIndex);
                    this.Model.SetValue("FDTitle", dyn["AttachmentName"], rowIndex);
                    this.Model.SetValue("FDValue", dyn["AttachmentSize"] + "KB", rowIndex);

                    // Format conditions use 1-based rows, hence rowIndex + 1.
                    formatConditionList.Add(new MobileFormatCondition() { Key = "FDeleteFile", Visible = _isCanDelete, Row = rowIndex + 1 });
                    if (StringUtils.EqualsIgnoreCase(file.Type, ".ppt") || StringUtils.EqualsIgnoreCase(file.Type, ".pptx"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "ppt.png", Row = rowIndex + 1 });
                    }
                    else if (StringUtils.EqualsIgnoreCase(file.Type, ".doc") || StringUtils.EqualsIgnoreCase(file.Type, ".docx"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "word.png", Row = rowIndex + 1 });
                    }
                    else if (StringUtils.EqualsIgnoreCase(file.Type, ".xls") || StringUtils.EqualsIgnoreCase(file.Type, ".xlsx"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "excel.png", Row = rowIndex + 1 });
                    }
                    else if (StringUtils.EqualsIgnoreCase(file.Type, ".pdf"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "pdf.png", Row = rowIndex + 1 });
                    }
                    else if (StringUtils.EqualsIgnoreCase(file.Type, ".txt"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "txt.png", Row = rowIndex + 1 });
                    }
                    else if (StringUtils.EqualsIgnoreCase(file.Type, ".zip") || StringUtils.EqualsIgnoreCase(file.Type, ".rar"))
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "zip.png", Row = rowIndex + 1 });
                    }
                    else
                    {
                        formatConditionList.Add(new MobileFormatCondition() { Key = "FImg", ImageKey = "file.png", Row = rowIndex + 1 });
                    }
                }
            }
            // When there are no images, _imgCount keeps its initial zero.
            if (imgFiles.Count > 0)
            {
                _imgCount = imgFiles.Count;
                AccessoryData accessoryData = new AccessoryData { FormId = _formId, BillId = _interId, Data = imgFiles };
                View.GetControl("FAttAddImageCtrl").SetValue(accessoryData.ToJsonString());
            }

            JSONObject tmpParam = null;
            if (otherFiles.Count > 0)
            {
                _fileCount = otherFiles.Count;
                // Each row gets 54 units of height plus one. Example: 3 files give 163.
                int listHeight = otherFiles.Count * 54 + 1;
                View.GetControl("FEntityFilesList").SetCustomPropertyValue("height", listHeight);
                AccessoryData accessoryData = new AccessoryData { FormId = _formId, BillId = _interId, Data = otherFiles };
                View.GetControl("FAttAddFileCtrl").SetValue(accessoryData.ToJsonString());

                this.View.GetControl<MobileListViewControl>("FEntityFilesList").setFormat(formatConditionList);

                this.View.UpdateView("FEntityFilesList");
            }
            else
            {
                // With no files, the list's empty-state element is shown instead of filling the
                // control.
                tmpParam = new JSONObject();
                tmpParam.Put("selecter", "div[data-kdid='FENTITYFILESLIST_nodata']");
                tmpParam.Put("isShow", true);
                View.AddAction("toggleElement", tmpParam);
            }

            // 隐藏标题
            tmpParam = new JSONObject();
            // The first list item is hidden on both paths, whether or not files were added.
            tmpParam.Put("selecter", "ul[data-kdid='FENTITYFILESLIST'] li:first");
            tmpParam.Put("isShow", false);
            View.AddAction("toggleElement", tmpParam);

            View.GetControl("FLabImageNum").SetCustomPropertyValue("value", string.Format(_fileNumTip, _imgCount));
            View.GetControl("FLabFileNum").SetCustomPropertyValue("value", string.Format(_fileNumTip, _fileCount));

            View.UpdateView("FLabImageNum");
            View.UpdateView("FLabFileNum");
        }

        /// <summary>
        /// Looks the id up only in the records loaded at open. An id outside them raises an
        /// exception with a localised data-error message instead of returning.
        /// </summary>
        public void GetAttachment(String attID)
        {
            DynamicObject dyn = _attachments.FirstOrDefault(att => att["Id"].ToString().Equals(attID));
            if (dyn != null)
            {
                DownloadFile(dyn);
            }
            else
            {
                throw new Exception(ResManager.LoadKDString("数据错误", "002011010000514", SubSystemType.MOB));
            }
        }

        private void DownloadFile(DynamicObject dyn)
        {
            // Writes the attachment to a temp folder, unless a file by that name is already there.
            // The client is then sent a handler URL that fetches it.
            string tempFilePath = HttpContext.Current.Request.PhysicalApplicationPath + KeyConst.TEMPFILEPATH;
            if (!Directory.Exists(tempFilePath))
            {
                Directory.CreateDirectory(tempFilePath);
            }
            string attachmentTitle = CommonFunctionUtil.FilterInvalidCharacterForFileName(dyn["AttachmentName"].ToString());
            var filename = CommonFunctionUtil.GetFileName(this.View.Context, dyn["Id"].ToString(), attachmentTitle);
            string fullName = Path.Combine(tempFilePath, filename);
            // An existing temp file is reused as is. The names come from GetFileName with the
            // record id and the cleaned title.
            if (!File.Exists(fullName))
            {
                // Records holding a file-service id are fetched from the service. Other records
                // must carry their bytes in Attachment.
                if (dyn.DynamicObjectType.Properties.ContainsKey("FileId") && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyn["FileId"]))
                {
                    var fileCenterId = dyn["FileId"].ToString();
                    UpDownloadService upDownloadService = new UpDownloadService();
                    upDownloadService.DownloadSaveLocal(new TFileInfo()
                    {
                        FileId = fileCenterId,
                        CTX = View.Context,
                        FilePath = fullName,                   
                    });
                }
                else
                {
                    var buffer = (byte[])dyn["Attachment"];
                    // CreateNew throws if the file appears between the existence check and this
                    // call.
                    using (FileStream fs = new FileStream(fullName, FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                    {
                        using (BinaryWriter bw = new BinaryWriter(fs))
                        {
                            bw.Write(buffer);
                            bw.Close();
                        }
                    }
                }
            }

            string downloadResult = "0";
            if (File.Exists(fullName))
            {
                // The handler is told whether the temp file exists. When neither source produced
                // it, "0" is sent instead of failing here.
                downloadResult = "1";
            }

            var sizeDouble = 0.0;
            double.TryParse(dyn["AttachmentSize"].ToString(), out sizeDouble);
            // Turns the stored KB value back into bytes. A value that does not parse leaves 0.
            sizeDouble = sizeDouble * 1024;

            var attName = Uri.EscapeDataString(attachmentTitle);
            var realFileName = Uri.EscapeDataString(filename);
            // The real file name is escaped, base64-encoded as UTF-8, then escaped again, so the
            // query value uses only URL-safe characters.
            realFileName = Uri.EscapeDataString(realFileName.GetUtf8Bytes().ToBase64());

            string downloadUrl = "../xmobile/XMobileAttachmentHandler.ashx?method=getfile&attname=" + realFileName + "&attAliasName=" + attName + "&attSize=" + sizeDouble + "&attExist=" + downloadResult;

            View.DownLoadFile(downloadUrl, dyn["ExtName"].ToString());
        }

        /// <summary>
        /// Takes a 0-based row of FEntityFilesList, reads the attachment id stored in FId, and
        /// downloads it. A missing row does nothing.
        /// </summary>
        private void DownloadFileByRowIndex(int rowIndex)
        {
            DynamicObject dyn = View.Model.GetEntityDataObject(View.BillBusinessInfo.GetEntity("FEntityFilesList"), rowIndex);
            if (dyn != null)
            {
                String attID = dyn["FId"].ToString();
                GetAttachment(attID);
            }
        }

        /// <summary>
        /// Only for record-stored files. It creates a thumbnail file next to the upload, saves its
        /// bytes with a new id, deletes the thumbnail, and returns the id. It returns an empty
        /// string for types that need no thumbnail, when no thumbnail file was produced, or when
        /// anything throws.
        /// </summary>
        private string ConvertNail(string filePath)
        {
            try
            {
                // 获取原图的扩展名
                string extension = Path.GetExtension(filePath);

                // 当上传的文件非图片文件时不进入转缩略图逻辑
                DocumentType masterType = DocumentTypeHelper.GetDocumentType(extension);
                if (!DocumentTypeHelper.NeedConvertToNail(masterType))
                {
                    return string.Empty;
                }

                // 获取原图所在目录
                string dirPath = Path.GetDirectoryName(filePath);

                // 创建缩略图文件名
                string thumbnailFileName = "Nail" + Guid.NewGuid() + extension;
                string thumbnailFilePath = Path.Combine(dirPath, thumbnailFileName);

                // 生成缩略图
                string thumbnailSizeArg = string.Empty;
                int masterWidth;
                int masterHeight;

                // ResizePicture fills in the size argument and the source image's width and
                // height, which are stored with the thumbnail.
                ResizePicture.Convert(filePath, thumbnailFilePath, ref thumbnailSizeArg,
                    out masterWidth, out masterHeight);

                // 判断缩略图是否存在
                if (!File.Exists(thumbnailFilePath))
                {
                    return string.Empty;
                }

                // 从本地文件系统读取字节数组
                byte[] thumbnailBytes;
                using (FileStream fs = new FileStream(thumbnailFilePath,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        thumbnailBytes = br.ReadBytes(Convert.ToInt32(fs.Length));
                    }
                }

                // 组织缩略图信息保存到缩略图数据库
                NailFileInfo nailInfo = new NailFileInfo()
                {
                    ThumbnailId = Guid.NewGuid().ToString(),
                    ThumbnailContent = thumbnailBytes,
                    MasterWidth = masterWidth,
                    MasterHeight = masterHeight,
                    ThumbnailSizeArg = thumbnailSizeArg
                };

                FileServerHelper.SaveNailInfo(Context, nailInfo);

                // 删除临时文件
                File.Delete(thumbnailFilePath);

                return nailInfo.ThumbnailId;
            }
            catch (Exception ex)
            {
                // 错误则记录日志,并忽略缩略图转换操作
                Logger.Error("BOS", "图片压缩失败，原图路径为：" + filePath, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// 检查功能权限
        /// </summary>
        /// <param name="opMenuKey"></param>
        /// <returns></returns>
        private bool CheckFuncPermission(string opMenuKey)
        {
            // Looks up the permission id for a menu key and asks the parent model whether the
            // current bill id passes it. Only the first result counts, and no results mean no
            // permission.
            var permId = OperatePermItems[opMenuKey];
            var permResults = _listsrcview.Model.FuncPermissionAuth(
                new string[] { _interId },
                permId);
            if (permResults != null && permResults.Count > 0)
            {
                var permResult = permResults.FirstOrDefault();
                return permResult != null && permResult.Passed;
            }
            return false;
        }

        /// <summary>
        /// 检查编辑权限
        /// </summary>
        /// <param name="opMenuKey"></param>
        /// <returns></returns>
        private bool CheckEditPermission(string opMenuKey)
        {
            // Grants a menu action only in edit mode, or in add-new mode once the bill has an id.
            // The function permission must pass first. The bill's status-based menu locks then
            // apply to the current status value.
            var permId = OperatePermItems[opMenuKey];
            var opStatus = View.ParentFormView.OpenParameter.Status;
            if (opStatus == OperationStatus.EDIT || (opStatus == OperationStatus.ADDNEW && !string.IsNullOrEmpty(_interId)))
            {
                if (!CheckFuncPermission(opMenuKey))
                {
                    return false;
                }
                var attCtrlInfo = _listsrcview.BillBusinessInfo.GetForm().AttachmentMenuControlInfo;
                if (attCtrlInfo != null)
                {
                    // The control field's current value picks the status rows that apply. Rows for
                    // other statuses are skipped.
                    var statusValue = ObjectUtils.GetString(_listsrcview.Model.GetValue(attCtrlInfo.ControlField));
                    foreach (var controlStatusItem in attCtrlInfo.ControlStatusItems)
                    {
                        if (controlStatusItem.StatusValue != statusValue)
                        {
                            continue;
                        }
                        if (ObjectUtils.IsNullOrEmpty(controlStatusItem.LockedListMenuItem))
                        {
                            continue;
                        }
                        foreach (var lockedListMenuItem in controlStatusItem.LockedListMenuItem)
                        {
                            // The first locked-menu entry matching this key decides the result.
                            // With no matching entry the action is allowed.
                            if (lockedListMenuItem.MenuKey == opMenuKey)
                            {
                                return !lockedListMenuItem.IsLocked;
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 按照权限配置情况初始化附件管理页面
        /// </summary>
        private void InitControl()
        {
            // Hides the native upload buttons for both controls. When uploading is allowed, it
            // wires the page's own trigger images to them and registers the client hooks that keep
            // the count tips current.
            JSONObject param = new JSONObject();

            param.Put("selecter", "img[upload-bt-kdid='FATTADDIMAGECTRL'],img[upload-bt-kdid='FATTADDFILECTRL']");
            param.Put("isShow", false);
            this.View.AddAction("toggleElement", param);

            JSONObject tabBarCss = new JSONObject();
            tabBarCss["FSave"] = "color:#ffffff;";

            // Deleting needs all three: a new client, file-permission checking turned on, and edit
            // permission. Uploading is blocked only when checking is on and edit permission fails.
            _isCanDelete = _isNewClient && _isCheckFilePermission && CheckEditPermission(OP_DELETE);
            _isCanUpload = !_isCheckFilePermission || CheckEditPermission(OP_UPLOAD);
            //是否需要检查编辑的权限
            if (_isCanUpload)
            {
                // bindProxyEvent forwards a click on the trigger image to the hidden upload button
                // named in target.
                param = new JSONObject();
                param.Put("selecter", "img[data-kdid='FIMGADDIMAGECTRLTRIGGER']");
                param.Put("target", "img[upload-bt-kdid='FATTADDIMAGECTRL']");
                param.Put("eventName", "click");
                View.AddAction("bindProxyEvent", param);

                param = new JSONObject();
                param.Put("selecter", "img[data-kdid='FIMGADDFILECTRLTRIGGER']");
                param.Put("target", "img[upload-bt-kdid='FATTADDFILECTRL']");
                param.Put("eventName", "click");
                View.AddAction("bindProxyEvent", param);

                param = new JSONObject();
                param.Put("fileEleKey", "FATTADDIMAGECTRL");
                param.Put("tipEleKey", "FLABIMAGENUM");
                param.Put("fileNumTip", _fileNumTip);
                View.AddAction("afterAddAttach", param);

                param = new JSONObject();
                param.Put("fileEleKey", "FATTADDFILECTRL");
                param.Put("listEleKey", "FENTITYFILESLIST");
                param.Put("tipEleKey", "FLABFILENUM");
                param.Put("fileNumTip", _fileNumTip);
                View.AddAction("afterAddAttach", param);
            }
            else
            {
                View.GetControl("FIMGADDIMAGECTRLTRIGGER").Visible = false;
                View.GetControl("FIMGADDFILECTRLTRIGGER").Visible = false;
                // The save button is hidden only when both upload and delete are unavailable,
                // because saving is what runs uploads and queued deletions.
                if (!_isCanDelete)
                {
                    tabBarCss["FSave"] += "display:none;";
                }
            }

            View.GetControl("FTabMenuField").SetCustomPropertyValue("bottomMenuStyle", tabBarCss);
        }

        /// <summary>
        /// 根据行号删除文件
        /// </summary>
        /// <param name="rowIndex"></param>
        private void DeleteFileByRowIndex(int rowIndex)
        {
            // Deletion is done by the client. It removes the row and file, then reports back
            // through MobileDeleteFile, which queues the id.
            JSONObject param = new JSONObject();
            param["fileEleKey"] = "FAttAddFileCtrl";
            param["listEleKey"] = "FEntityFilesList";
            param["rowIndex"] = rowIndex;

            View.AddAction("proxyDeleteFile", param);
        }

        /// <summary>
        /// 刷新附件数量文件显示
        /// </summary>
        private void UpdateFileCountTip(string fileEleKey, string tipEleKey)
        {
            // The client recounts the files in the control and writes the tip using the shared
            // format text.
            JSONObject param = new JSONObject();
            param["fileEleKey"] = fileEleKey;
            param["tipEleKey"] = tipEleKey;
            param["fileNumTip"] = _fileNumTip;

            View.AddAction("updateFileCountTip", param);
        }

        private void DeleteHistoryFiles()
        {
            // Deletes the queued records in one call. It then removes the file-service copy of
            // each record whose FileStorage is set and is not "0". Failed service deletions are
            // logged and do not stop the loop.
            if (_delIds != null && _delIds.Count > 0)
            {
                var formMeta = (FormMetadata)MetaDataServiceHelper.Load(Context, "BOS_Attachment", true);
                var dynObjType = formMeta.BusinessInfo.GetDynamicObjectType();
                BusinessDataServiceHelper.Delete(Context, _delIds.ToArray(), dynObjType);

                foreach (var id in _delIds)
                {
                    // The stored-file lookup uses only records loaded at open. Ids without a match
                    // get their record deleted but no service call.
                    var dyn = _attachments.FirstOrDefault(att => att["id"].ToString().Equals(id));
                    if (dyn != null)
                    {
                        if (dyn.DynamicObjectType.Properties.ContainsKey("FileStorage")
                            && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(dyn["FileStorage"])
                            && !dyn["FileStorage"].Equals("0"))
                        {
                            var fileID = Convert.ToString(dyn["FileId"]);
                            TFileInfo fileinfo = new TFileInfo()
                            {
                                CTX = View.Context,
                                FileId = fileID
                            };
                            UpDownloadService upDownloadService = new UpDownloadService();
                            var result = upDownloadService.Delete(fileinfo);
                            if (!result.Success)
                            {
                                Logger.Error("BOS", result.Message, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only forms that name both a create and a use organisation field can set the flag. If
        /// either value is missing, the flag stays false.
        /// </summary>
        private void SetIsDifferentOrg(IMobileBillView view)
        {
            Form parentForm = view.BillBusinessInfo.GetForm();
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(parentForm.CreateOrgFieldKey)
                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(parentForm.UseOrgFieldKey))
            {
                var createOrg = view.BillModel.GetValue(parentForm.CreateOrgFieldKey) as DynamicObject;
                var useOrg = view.BillModel.GetValue(parentForm.UseOrgFieldKey) as DynamicObject;

                if (createOrg != null && useOrg != null && !Equals(createOrg["Id"], useOrg["Id"]))
                {
                    _isDifferentOrg = true;
                }
            }
        }

        /// <summary>
        /// 检查附件上传人与删除人是否不一致（使用全局参数控制）
        /// </summary>
        /// <param name="dyn"></param>
        /// <returns></returns>
        private bool CheckDelMakerIsDifferent(DynamicObject dyn)
        {
            // The check applies only when the global parameter exists and requires the same
            // deleter and creator. Otherwise, and when the creator id is missing or not numeric,
            // deletion is allowed.
            if (GlobalParameter == null || !GlobalParameter.IsSameAttachmentDeleterMaker)
            {
                return false;
            }

            long createId;
            if (dyn["CreateMen_Id"] == null || !long.TryParse(dyn["CreateMen_Id"].ToString(), out createId))
            {
                return false;
            }
            if (this.Context.UserId == createId)
            {
                return false;
            }

            return true;
        }

        private bool CheckAttachmentOrgDifferent(DynamicObject dyn)
        {
            // True only for records whose InterID differs from this bill's id while the
            // organisations differ. In practice these are records listed through the base-data
            // master id in OnInitialize's filter.
            if (dyn.DynamicObjectType.Properties.ContainsKey("InterID")
                && !_interId.Equals(dyn["InterID"])
                && _isDifferentOrg)
            {
                return true;
            }

            return false;
        }

        #endregion 内部方法
    }
}
