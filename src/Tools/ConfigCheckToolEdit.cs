/*
 * Hosts one configuration-check form at a time inside the FPanelCheckObject panel. At initialise
 * it loads all check objects into a dictionary. After binding, it fills the FCheckObject combo
 * from that dictionary and shows the first entry; changing the combo replaces the hosted page. The
 * tbCheck toolbar item runs ToolsServiceHelper.ConfigCheck on the hosted page's data, writes the
 * result back and refreshes that child view. _pageId ties these steps together by naming the child
 * page currently hosted.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Tools
{
    public class ConfigCheckToolEdit : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Page id of the child page now in the panel; it stays empty until the first page is
        /// shown.
        /// </summary>
        private string _pageId = string.Empty;
        private Dictionary<string, CheckObjectInfo> _dicCheckObject;
        public override void OnInitialize(InitializeEventArgs e)
        {
            _dicCheckObject = CheckObjectInfo.GetAllCheckObjects();
        }
        public override void AfterBindData(EventArgs e)
        {
            // If there are no check objects, the combo is not filled and no page is shown.
            if (_dicCheckObject != null && _dicCheckObject.Count > 0)
            {
                BindCheckObjectBox();
                ShowCheckObjectPage(_dicCheckObject.First().Value);
            }
        }

        public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbCheck"))
            {
                // A null view means no hosted child page was found, and the click does nothing.
                var view = this.View.GetView(_pageId);
                if (view != null)
                {
                    var dyo = ToolsServiceHelper.ConfigCheck(this.Context, view.Model.DataObject);
                    view.Model.DataObject = dyo;
                    view.UpdateView();
                    // The child's refresh is passed on through this view's SendDynamicFormAction,
                    // as is also done when an old page is closed.
                    this.View.SendDynamicFormAction(view);
                }
            }
        }
        public override void DataChanged(DataChangedEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.Key, "FCheckObject") && this.Model.GetValue("FCheckObject") != null)
            {
                string checkObject = this.Model.GetValue("FCheckObject").ToString();
                // The combo value is looked up as a dictionary key. A value that is not found
                // leaves the current page in place.
                if (_dicCheckObject.TryGetValue(checkObject, out var checkObjectInfo))
                {
                    ShowCheckObjectPage(checkObjectInfo);
                }
            }
        }

        private void BindCheckObjectBox()
        {
            var check = this.View.GetControl<ComboFieldEditor>("FCheckObject");
            List<EnumItem> items = new List<EnumItem>();
            foreach (var item in _dicCheckObject)
            {
                EnumItem enumItem = new EnumItem();
                enumItem.Value = item.Value.FormId;
                enumItem.EnumId = enumItem.Value;
                enumItem.Caption = item.Value.FormName;
                items.Add(enumItem);
            }
            check.SetComboItems(items);
            // Preselects the first dictionary key, which is the same entry AfterBindData then
            // shows.
            this.Model.SetValue("FCheckObject", _dicCheckObject.First().Key);
        }
        /// <summary>
        /// Closes the previously hosted page, if there is one, before opening the new form in the
        /// panel under a fresh page id. The panel therefore holds one check page at a time.
        /// </summary>
        private void ShowCheckObjectPage(CheckObjectInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (string.IsNullOrWhiteSpace(_pageId))
            {
                _pageId = Guid.NewGuid().ToString();
            }
            else
            {
                var oldView = this.View.GetView(_pageId);
                if (oldView != null)
                {
                    oldView.Close();
                    this.View.SendDynamicFormAction(oldView);
                }
            }
            _pageId = Guid.NewGuid().ToString();
            DynamicFormShowParameter para = new DynamicFormShowParameter();
            para.OpenStyle.ShowType = ShowType.InContainer;
            para.OpenStyle.TagetKey = "FPanelCheckObject";
            para.FormId = info.FormId;
            para.ParentPageId = this.View.PageId;
            para.PageId = _pageId;
            this.View.ShowForm(para);
        }
    }
}
