/*
 * Adds a breadcrumb of grouping dimensions to a mobile list and filters the list's "FLIST" control
 * by the group the user picks. On open, a flag is stored in the open parameters. While the flag is
 * set, filter preparation points the tree model at root group "0", and the next data bind loads
 * the form's dimensions into the service, seeds the breadcrumb, then clears the flag. After every
 * bind, the dimension list and the breadcrumb are sent to the control. A breadcrumb click either
 * opens the group-selection form or switches the dimension, and both paths end in RefreshF8List,
 * which turns the breadcrumb into the list filter.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("F8分组维度面包屑导航")]
    public class F8GroupCrumbNav : AbstractMobileListPlugin
    {
        #region 初始化数据
        /// <summary>
        /// 控件标识
        /// </summary>
        private const string C_GROUPENTRY = "FLIST";
        /// <summary>
        /// Holds the FormGroups, GroupLink and CurrFormGroup state that binding, click handling and
        /// refresh all read and write. The selection form keeps its own instance and receives this
        /// state through open parameters.
        /// </summary>
        private F8GroupService f8Service = new F8GroupService();

        /// <summary>
        /// First-load flag: set to 1 in PreOpenForm and set to 0 after the first AfterBindData, so
        /// later binds keep whatever breadcrumb the user has built.
        /// </summary>
        private const string C_IS_INIT_GROUPENTRY = "IS_INIT_GROUPENTRY";
        #endregion

        private JSONArray GroupLink => f8Service.GroupLink;
        private JSONArray FormGroups => f8Service.FormGroups;
        /// <summary>
        /// A missing "noShowGroupLink" parameter means false. Convert.ToBoolean accepts a bool, or
        /// a string that reads "true" or "false".
        /// </summary>
        private bool NoShowGroupLink {
            get
            {
                bool noShowGroupLink = false;
                if (this.View.OpenParameter.GetCustomParameter("noShowGroupLink") != null)
                {
                    noShowGroupLink = Convert.ToBoolean(this.View.OpenParameter.GetCustomParameter("noShowGroupLink"));
                }
                return noShowGroupLink;
            }
        }
        //获取表单对象
        private Form BillForm => this.View.BillBusinessInfo.GetForm();
        #region 插件事件

        public override void PreOpenForm(PreOpenFormEventArgs e)
        {
            // The flag is written both to the parameters being opened and to any view the parent
            // already holds under the same page id.
            e.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 1);
            IDynamicFormView _View = e.ParentView.GetView(e.OpenParameter.PageId);
            if (_View != null)
            {
                _View.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 1);
            }
        }

        public override void PrepareFilterParameter(FilterArgs e)
        {
            string isInitGroup = Convert.ToString(this.View.OpenParameter.GetCustomParameter(C_IS_INIT_GROUPENTRY));
            // The flag is compared as the string "1" because Convert.ToString turns the stored int
            // 1 into "1" and a missing value into "".
            if (isInitGroup == "1" && !NoShowGroupLink)
            {
                //首次加载选中根
                string groupId = "0";
                this.View.OpenParameter.FilterParameter.SelectedGroupIds = null;
                // If the model is not a tree list model, only the selected group ids are cleared.
                ITreeListModel model = this.Model as ITreeListModel;
                if (model != null)
                {
                    model.CurrGroupParentId = groupId;
                    model.CurrSelectIds = groupId;
                }
            }
        }

        /// <summary>
        /// 界面数据绑定完成
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            string isInitGroup = Convert.ToString(this.View.OpenParameter.GetCustomParameter(C_IS_INIT_GROUPENTRY));
            if (isInitGroup == "1"&& !NoShowGroupLink)
            {
                InitData();
                // The flag is cleared only after InitData has filled the service, so any later
                // bind skips the reset.
                this.View.OpenParameter.SetCustomParameter(C_IS_INIT_GROUPENTRY, 0);
            }
            //初始化维度
            if (FormGroups != null && FormGroups.Count > 0)
            {
                // This runs on every bind, not just the first, so the control always shows the
                // service's current dimensions and breadcrumb.
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("formGroups", FormGroups);
                this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
            }
        }

        /// <summary>
        /// 分录面包屑导航点击
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)
        {
            if (e.MenuId.ToUpper() == C_GROUPENTRY)
            {
                // The key is expected as prefix|id|flag. For example,
                // "Mob$GroupCatalogCrumbNav|123|true" opens the selector with parent id 123, and
                // any flag other than "true" switches the dimension to id 123. A key that does not
                // split into exactly three parts, or has another prefix, is ignored.
                string[] data = e.BarItemKey.Split('|');
                if (data.Length == 3 && data[0].Equals("Mob$GroupCatalogCrumbNav"))
                {
                    if (data[2] == "true")
                    {
                        OpenSelectGroup(data[1]);
                    }
                    else
                    {
                        f8Service.ResetCurrFormGroup(data[1]);
                        RefreshF8List();
                    }
                }
            }
        }

        #endregion

        #region 自定义函数

        /// <summary>
        /// 获取所有F8维度
        /// </summary>
        /// <returns></returns>
        private void InitData()
        {
            // If the form has no groups, the service is left as it was. Otherwise both arrays are
            // cleared before refilling, so running this again does not duplicate entries.
            List<FormGroup> listFormGroup = BillForm.FormGroups;
            if (listFormGroup != null && listFormGroup.Count > 0)
            {
                if (f8Service.FormGroups != null && f8Service.FormGroups.Count > 0)
                {
                    f8Service.FormGroups.Clear();
                }
                if (f8Service.GroupLink != null && f8Service.GroupLink.Count > 0)
                {
                    f8Service.GroupLink.Clear();
                }
                foreach (var formGroup in listFormGroup)
                {
                    f8Service.AddFormGroups(formGroup);
                }
                f8Service.InitCurrFormGroup();
                if (f8Service.CurrFormGroup != null && f8Service.CurrFormGroup.Count > 0)
                {
                    // The breadcrumb starts with one entry for the current dimension, with an
                    // empty parent id and the flag true. RefreshF8List later reads entry 0 as the
                    // dimension's field key.
                    f8Service.AddGroupLink(f8Service.CurrFormGroup["id"].ToString(), f8Service.CurrFormGroup["name"].ToString(), "", true);
                }
            }
        }

        /// <summary>
        /// Returns without opening anything when no dimension is current. The clicked id is passed
        /// as "parentId", along with the breadcrumb, the dimension list and the current dimension.
        /// </summary>
        private void OpenSelectGroup(string id)
        {
            if (f8Service.CurrFormGroup == null)
            {
                return;
            }
            var currGroup = f8Service.CurrFormGroup;
            if (currGroup == null)
            {
                return;
            }
            MobileShowParameter para = new MobileShowParameter();
            para.ParentPageId = this.View.PageId;
            para.OpenStyle.ShowType = ShowType.InContainer;
            para.Width = 320;
            para.Height = 400;
            para.OffsetStyle = "b";
            para.CustomComplexParams.Add("Grouplink", GroupLink);
            para.CustomComplexParams.Add("FormGroups", FormGroups);
            para.CustomComplexParams.Add("CurrFormGroup", currGroup);
            para.CustomParams.Add("parentId", id);
            para.Caption = ResManager.LoadKDString("分组维度", "00215424030033797", SubSystemType.WEB);
            para.FormId = "MOB_F8GroupSelect";
            this.View.ShowForm(para, delegate (FormResult result)
            {
                if (result != null && result.ReturnData != null)
                {
                    // The returned array replaces the breadcrumb outright. If the form closes
                    // without return data, nothing changes.
                    f8Service.GroupLink = (JSONArray)result.ReturnData;
                    JSONObject groupLink = (JSONObject)f8Service.GroupLink[0];
                    string gid = groupLink["id"].ToString();
                    // The current dimension becomes the FormGroups entry whose id matches
                    // breadcrumb entry 0, or null if no entry matches.
                    var currFormGroup = f8Service.FormGroups.FirstOrDefault(g => ((JSONObject)g)["id"].Equals(gid)) as JSONObject;
                    f8Service.CurrFormGroup = currFormGroup;
                    RefreshF8List();
                }
            });
        }

        /// <summary>
        /// 刷新F8列表
        /// </summary>
        private void RefreshF8List()
        {
            Dictionary<string, object> selectedGroupIds = null;
            string selectGroupId = "0";
            // With only the dimension crumb, or when the last id is "0" or "-1", the list is left
            // unfiltered (selectedGroupIds stays null) at group "0". For example, a breadcrumb of
            // [dimension, A, B] filters on the dimension's field key, using B's id.
            if (GroupLink.Count > 1)
            {
                selectGroupId = ((JSONObject)GroupLink[GroupLink.Count - 1])["id"].ToString();
                if (selectGroupId != "0" && selectGroupId != "-1")
                {
                    selectedGroupIds = new Dictionary<string, object>();
                    var groupfieldKey = ((JSONObject)GroupLink[0])["id"].ToString();
                    selectedGroupIds[groupfieldKey] = selectGroupId;
                }
            }
            Core.CommonFilter.FilterParameter filterParameter = this.View.Model.FilterParameter;
            ITreeListModel model = this.Model as ITreeListModel;
            if (model != null)
            {
                // The tree model's parent and selected ids follow the filter, so both are "0"
                // whenever the list is unfiltered.
                model.CurrGroupParentId = selectGroupId;
                model.CurrSelectIds = selectGroupId;
            }
            filterParameter.SelectedGroupIds = selectedGroupIds;
            this.View.RefreshByFilter();
            // The breadcrumb is sent again after the refresh so the control shows any change made
            // by the selection form or a dimension switch.
            this.View.GetControl(C_GROUPENTRY).SetCustomPropertyValue("groupLink", GroupLink);
        }

        #endregion
    }
}
