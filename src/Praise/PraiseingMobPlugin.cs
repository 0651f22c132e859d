/*
 * Records a praise from the current user for a chosen colleague on a mobile form. OnInitialize
 * loads the MOB_PraiseBillInfo metadata and either creates an empty bill object or loads an
 * existing one by the FInnerID parameter; both are kept in fields. Clicking FSave copies the
 * praised user, the current time and the remarks into that object. It also fills the praising user
 * from the XunTong user map when one matches, saves the object through BusinessDataServiceHelper
 * and shows the operation messages.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.DataEntity.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.SqlBuilder;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.Mobile.FormPlugIns.Praise
{
    /// <summary>
    /// 我要点赞移动表单插件
    /// </summary>
    [Description("我要点赞移动表单插件")]
    public class PraiseingMobPlugin : AbstractMobilePlugin
    {
        #region 插件事件

        /// <summary>
        /// 界面初始化时触发
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            FormMetadata meta = MetaDataServiceHelper.Load(this.Context, "MOB_PraiseBillInfo", true) as FormMetadata;
            _info = meta.BusinessInfo;
            // An FInnerID of 0 or below starts a new bill; a positive value loads that bill, so
            // the save updates it.
            int id = Convert.ToInt32(e.Paramter.GetCustomParameter("FInnerID"));
            if (id <= 0) _currentSaveObj = new DynamicObject(_info.GetDynamicObjectType());
            else _currentSaveObj = BusinessDataServiceHelper.LoadSingle(this.Context, id, meta.BusinessInfo.GetDynamicObjectType());
        }

        /// <summary>
        /// 按钮点击事件后发生
        /// </summary>
        /// <param name="e"></param>
        public override void AfterButtonClick(AfterButtonClickEventArgs e)
        {
            base.AfterButtonClick(e);
            //点击保存按钮
            if (StringUtils.EqualsIgnoreCase(e.Key, "FSave"))
            {
                SaveData();
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 保存点赞数据
        /// </summary>
        private void SaveData()
        {
            DynamicObject byPraiseUser = Model.GetValue("FByPraiseUser") as DynamicObject;
            // A praised user is required; without one, nothing is written to the bill object and
            // nothing is saved.
            if (byPraiseUser == null)
            {
                base.View.ShowMessage("请选择被点赞人！", MessageBoxType.Notice);
                return;
            }

            var byPraiseUserField = _info.GetField("FByPraiseUser") as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField;
            // Only the praised user's primary key is written, through the field's reference ID
            // property, on the bill object rather than the form model.
            byPraiseUserField.RefIDDynamicProperty.SetValue(_currentSaveObj, byPraiseUser[byPraiseUser.DynamicObjectType.PrimaryKey.Name]);

            _info.GetField("FDatetime").DynamicProperty.SetValue(_currentSaveObj, DateTime.Now);
            _info.GetField("FRemarks").DynamicProperty.SetValue(_currentSaveObj, Model.GetValue("FRemarks"));
            // 这里根据openID获取办公人员（点赞人)
            var openID = UserXunTongServiceHelper.GetXunTongOpenID(this.Context, Convert.ToInt32(this.Context.UserId));
            // The praising user is set only when the current user has a XunTong open ID and a row
            // in T_SEC_XTuserMap matches it; otherwise FPraiseUser keeps whatever the bill object
            // already had.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(openID))
            {
                var sql = "select * from T_SEC_XTuserMap where FOPENID=@FOPENID";
                var userMaps = DBServiceHelper.ExecuteDynamicObject(this.Context, sql, null, null, CommandType.Text, new SqlParam("@FOPENID", KDDbType.String, openID));
                if (userMaps != null && userMaps.Count > 0)
                {
                    // The open ID is passed as a query parameter; when several rows match, the FID
                    // of the first one returned is used.
                    var userMap = userMaps[0];
                    var praiseUserField = _info.GetField("FPraiseUser") as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField;
                    praiseUserField.RefIDDynamicProperty.SetValue(_currentSaveObj, userMap["FID"]);

                }
            }
            //调用保存接口
            IOperationResult saveResult = BusinessDataServiceHelper.Save(this.Context, _info, new DynamicObject[] { _currentSaveObj }, null, "Save");
            #region 保存结果
            //保存成功
            if (saveResult.IsSuccess == true)
            {
                if (saveResult.SuccessDataEnity != null && saveResult.SuccessDataEnity.Count() > 0)
                {
                    var savedObj = saveResult.SuccessDataEnity.FirstOrDefault();
                    var pkField = savedObj.DynamicObjectType.PrimaryKey.Name;
                    var Id = Convert.ToInt32(savedObj[pkField]);
                }

                StringBuilder builder = new StringBuilder();
                // On success, every operation message is shown as a notice, each followed by ';'.
                foreach (OperateResult operateResult in saveResult.OperateResult)
                {
                    builder.Append(operateResult.Message).Append(";");
                }
                base.View.ShowMessage(builder.ToString(), MessageBoxType.Notice);
            }
            //保存失败
            else
            {
                StringBuilder sb = new StringBuilder();
                // On failure, only the messages of unsuccessful operations are collected, one per
                // line.
                foreach (var opResult in saveResult.OperateResult)
                {
                    if (!opResult.SuccessStatus)
                    {
                        sb.AppendLine(opResult.Message + ";");
                    }
                }
                base.View.ShowErrMessage(string.Format("保存失败：{0}", sb.ToString()));
            }
            #endregion
        }
        #endregion

        #region 属性

        /// <summary>
        /// Bill metadata and the object being edited, set in OnInitialize and used by SaveData; the
        /// same object is saved again on each click.
        /// </summary>
        private BusinessInfo _info;
        private DynamicObject _currentSaveObj;
        #endregion
    }
}
