/*
 * Shows the contacts already picked, lets the user remove them, and returns to the opener with
 * either a refresh request or the final selection. OnInitialize builds the helper from the
 * selectedUser open parameter; AfterCreateNewData renders the list, and AfterBindData writes the
 * count label. A deleteUser request removes one id through the helper and refreshes the count. The
 * close button returns needRefresh with isSelectedForm, and the OK button returns isSubmit with
 * the selected-user dictionary; both then close the view.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.ServiceHelper;
using System.ComponentModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("移动-已择联系人")]
    public class MobSelectedContactEdit : AbstractMobilePlugin
    {
        /// <summary>
        /// Control key of the count label, used by both count updates.
        /// </summary>
        private static string FSELECTEDUSERLABLE = "FSELECTEDUSERLABLE";

        private MobSelectContactHelper _selectContactHelper;
        
        protected MobSelectContactHelper SelectContactHelper
        {
            get
            {
                // Falls back to building the helper if OnInitialize has not done so.
                return _selectContactHelper ?? this.GetMobSelectContactHelper();
            }
        }
        #region 事件
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);

            // Must run before the other handlers, because they use the field directly.
            GetMobSelectContactHelper();
        }

        public override void AfterCreateNewData(EventArgs e)
        {
            base.AfterCreateNewData(e);

            // The list is rendered here, when new data is created.
            LoadHtmlTemplate();
        }

        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            // Wraps the count in a span.
            UpdateSelectedUserCountInPage(@"<span>{0}</span>");
        }

        /// <summary>
        /// 移动端处理
        /// </summary>
        /// <param name="e"></param>
        public override void AfterMobileClientRequest(MobileClientRequestEventArgs e)
        {
            base.AfterMobileClientRequest(e);

            switch (e.Key)
            {
                //删除已选人员
                case "deleteUser":
                    // A blank or missing id becomes an empty string before it is deleted.
                    string deleteUser = ObjectUtils.IsNullOrEmptyOrWhiteSpace(e.Value) ? string.Empty : e.Value.ToString().Trim();
                    DeleteUser(deleteUser);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// 单击
        /// </summary>
        /// <param name="e"></param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            base.ButtonClick(e);

            if (e.Key == null)
            {
                return;
            }

            // Upper-casing makes the key match ignore case.
            var key = e.Key.ToUpper();
            switch (key)
            {
                case "FCLOSEBUTTON":
                    CloseForm();
                    break;
                case "FOKBUTTON":
                    Submit();
                    break;
                default: break;
            }
        }
        #endregion 
        
        // 更新已选人员个数到页面
        protected virtual void UpdateSelectedUserCountInPage(string countFormat = null)
        {
            // A null countFormat is passed to the helper unchanged.
            var selectedUserMsg = _selectContactHelper.GetSelectedUserMsg(countFormat);
            View.GetControl(FSELECTEDUSERLABLE).SetValue(selectedUserMsg);
            View.UpdateView(FSELECTEDUSERLABLE);
        }

        // 获取MobSelectContactHelper
        protected virtual MobSelectContactHelper GetMobSelectContactHelper()
        {
            var selectedUserDict = View.OpenParameter.GetCustomParameter("selectedUser") as Dictionary<string, JSONObject>;

            _selectContactHelper = new MobSelectContactHelper(View, selectedUserDict);

            return _selectContactHelper;
        }
        // 删除已选择人员
        protected virtual  void DeleteUser(string userId)
        {
            // Removes the id from the helper's selection, then refreshes the count label.
            _selectContactHelper.DeleteSelectUser(userId);

            this.UpdateSelectedUserInfoInPage();
        }
        // 更新已选人员到页面
        protected virtual  void UpdateSelectedUserInfoInPage()
        {
            _selectContactHelper.UpdateSelectedUserInfoInPage(FSELECTEDUSERLABLE);
        }

        // 加载html模板
        protected virtual void LoadHtmlTemplate()
        {
            _selectContactHelper.LoadHtmlTemplate();
            #region 初始化页面方法
            var initParams = new JSONObject();
            initParams["language"] = _selectContactHelper.GetLanguageJson();
            _selectContactHelper.InitPage(initParams);
            #endregion 初始化页面方法

            #region 接收到列表方法
            var selectedUserlistParams = new JSONObject();
            selectedUserlistParams["showDeleteBtn"] = true;
            selectedUserlistParams["photoPosition"] = "line";
            // Lists the current values of the selection dictionary, each shown with a delete
            // button.
            selectedUserlistParams["list"] = _selectContactHelper.SelectedUserDict.Values;
            _selectContactHelper.LoadSelectUserListInPage("FSELETEDLISTFLOWLAYOUT", selectedUserlistParams);
            #endregion 接收到列表方法
        }
        
        // 关闭页面
        protected virtual void CloseForm()
        {
            if (View.ParentFormView != null)
            {
                var param = new JSONObject();
                // isSelectedForm tells the opener which form closed. needRefresh makes the
                // picker's callback reload its lists.
                param["needRefresh"] = true;
                param["isSelectedForm"] = true;
                View.ReturnToParentWindow(param);
            }
            View.Close();
        }
        
        //提交数据
        protected virtual void Submit()
        {
            if (View.ParentFormView != null)
            {
                var param = new JSONObject();
                param["isSubmit"] = true;
                // Same reply shape as the picker's Submit, so the picker's callback can chain its
                // own submit.
                param["selectedUserDict"] = _selectContactHelper.SelectedUserDict;
                View.ReturnToParentWindow(param);
            }
            View.Close();
        }
    }
}
