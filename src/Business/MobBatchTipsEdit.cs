/*
 * Shows the results of a batch operation in a mobile popup. On initialize it reads a session key
 * from the custom parameters. After binding, it takes the OperateResultCollection stored under
 * that key in the parent view's session, removes it from the session, and adds one row per result
 * to the FMobileListViewEntity entry. A missing key, parent or session, or a value that is null,
 * of another type or empty, yields a single error row instead.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    public class MobBatchTipsEdit : AbstractMobilePlugin
    {
        protected string _resultSessionKey = string.Empty;
        private string _entryKey = "FMobileListViewEntity";

        /// <summary>
        /// 初始化插件事件
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            base.OnInitialize(e);
            // The key names the parent-session entry that holds the results. It is empty when not
            // passed, which AfterBindData treats as an error.
            _resultSessionKey = (string)e.Paramter.GetCustomParameter("_ResultSessionKey");//获取自定义参数
        }

        /// <summary>
        /// 绑定数据后事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            base.AfterBindData(e);

            //优先判断参数是否正常
            if (ObjectUtils.IsNullOrEmpty(_resultSessionKey) == true
                || this.View.ParentFormView == null
                || this.View.ParentFormView.Session == null
                || ListUtils.IsEmpty(this.View.ParentFormView.Session) == true)
            {
                CreateErrorRow();
                return;
            }

            //获取动态表单插件 _resultSessionKey 提交的SESSION数据
            object TempValue_Result = null;
            // TryGetValue leaves TempValue_Result null when the key is absent, and the type check
            // below then produces the error row.
            this.View.ParentFormView.Session.TryGetValue(_resultSessionKey, out TempValue_Result);

            //处理完后于父表单清空相应参数
            this.View.ParentFormView.Session[_resultSessionKey] = null;
            // The entry is cleared and removed before its value is checked, so the key is consumed
            // once even when the value proves unusable.
            this.View.ParentFormView.Session.Remove(_resultSessionKey);

            //判断信息是否为空
            if (TempValue_Result == null
                || !(TempValue_Result is OperateResultCollection)
                || ListUtils.IsEmpty(((OperateResultCollection)TempValue_Result)) == true)
            {
                CreateErrorRow();
                return;
            }

            //移动填充数据
            OperateResultCollection operateResults = TempValue_Result as OperateResultCollection;
            foreach (var item in operateResults)
            {
                // Rows follow the collection's order, each added through CreateNewRow, and the
                // entry is refreshed once after the loop.
                CreateNewRow(item);

            }

            //刷新界面
            this.View.UpdateView(_entryKey);
            //设置Allin样式，图片 缺少样式

            JSONObject css = new JSONObject();
            // The close control's text colour is set through its "tabMenuStyle" custom property.
            css["close"] = "color: #ffffff;";
            this.View.GetControl("F_MOB_Close").SetCustomPropertyValue("tabMenuStyle", css);
            return;
        }

        private void CreateNewRow(OperateResult result)
        {
            //创建新行
            this.Model.CreateNewEntryRow(_entryKey);
            // The new row is the last one, so its index is the count minus one. FSeq is 1-based
            // text; for example, index 2 gets "3".
            int rowIndex = this.Model.GetEntryRowCount(_entryKey) - 1;

            this.Model.SetValue("FSeq",(rowIndex + 1).ToString(),rowIndex);
            this.Model.SetValue("FName", result.Name, rowIndex);
            // Status is stored as text: "1" for success, "0" otherwise.
            this.Model.SetValue("FStatus", result.SuccessStatus == true ? "1" : "0", rowIndex);
            this.Model.SetValue("FMessage", result.Message, rowIndex);

            return;
        }

        //错误的话 加一行 处理结果无法显示，请到PC端处理。
        private void CreateErrorRow()
        {
            string msg = ResManager.LoadKDString("无法读取要显示的操作结果！", "002013030004297", SubSystemType.MOB);

            // The error is shown as an ordinary failed result, so it uses the same row layout as
            // real results.
            OperateResult result = new OperateResult()
            {
                Name = ResManager.LoadKDString("处理结果无法显示，请到PC端处理。", "0025534000007416", SubSystemType.MOB),
                SuccessStatus = false,
                Message = msg
            };
            CreateNewRow(result);

            // The refresh is done here because every caller returns right after adding the error
            // row.
            this.View.UpdateView(_entryKey);

            return;
        }
    }
}
