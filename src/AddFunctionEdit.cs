/*
 * Lets a user choose which common functions are added to their list. After data binding, the
 * user's functions are loaded from the mobile service and kept as shared state, and each one
 * becomes a row in the list edit view. Clicking a row sets the IsAdd flag on the matching loaded
 * function. The "navok" button saves the whole list, unchanged entries included, returns "OK" to
 * the parent window and closes the form. The pad subclass changes only where the list comes from.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("添加应用插件")]
    public class AddFunctionEdit : AbstractMobilePlugin
    {
        private List<ListEditViewItem> _listItem = new List<ListEditViewItem>();
        /// <summary>
        /// Maps each function id to its ShowType.
        /// </summary>
        private Dictionary<string, string> _dctFormOpenParam = new Dictionary<string, string>();
        private List<UserCommonFunction> _userCommonFunctions = new List<UserCommonFunction>();
        public override void AfterBindData(EventArgs e)
        {
            FillData();
        }

        public override void ListEditViewClick(ListEditViewClickEventArgs e)
        {
            // Rows are built in the same order as _userCommonFunctions, so e.Row indexes both
            // lists; First throws if no function id matches.
            ListEditViewItem selectItem = this._listItem[e.Row];
            var currItem =
                this._userCommonFunctions.First((t) =>
                    StringUtils.EqualsIgnoreCase(t.FunctionId, selectItem.id));
            // A click value that converts to false clears IsAdd, and true sets it.
            if (!Convert.ToBoolean(e.Value))
            {
                currItem.IsAdd = false;
            }
            else
            {
                if (Convert.ToBoolean(e.Value))
                {
                    currItem.IsAdd = true;
                }
            }
        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (StringUtils.EqualsIgnoreCase(e.MenuKey, "navok"))
            {
                // Saving happens before the parent gets its result.
                MobileServiceHelper.SaveUserCommonFunction(this.Context, _userCommonFunctions.ToArray());
                this.View.ReturnToParentWindow(new FormResult("OK"));
                this.View.Close();
            }
        }

        private void FillData()
        {
            _userCommonFunctions = this.GetUserCommonFunction();
            // Both collections are rebuilt on each bind, so a rebind neither shows stale rows nor
            // repeats dictionary keys.
            _dctFormOpenParam = new Dictionary<string, string>();
            _listItem = new List<ListEditViewItem>();
            foreach (UserCommonFunction userCommonFunction in _userCommonFunctions)
            {
                var item = new ListEditViewItem()
                {
                    id = userCommonFunction.FunctionId,
                    text = userCommonFunction.FunctionName,
                    icon = userCommonFunction.AppIcon,
                    isadd = userCommonFunction.IsAdd ? "1" : "0",
                };

                this._listItem.Add(item);
                // Dictionary.Add throws if two functions share an id.
                this._dctFormOpenParam.Add(item.id, userCommonFunction.ShowType);
            }
            ListEditView listEditView = this.View.GetControl<ListEditView>("FListEditView");
            listEditView.SetItems(this._listItem);
        }
        /// <summary>
        /// Subclasses override this to load a different function list.
        /// </summary>
        protected virtual List<UserCommonFunction> GetUserCommonFunction()
        {
            return MobileServiceHelper.GetUserCommonFunction(this.Context);
        }
    }

    [Description("pad添加应用插件")]
    public class AddPadFunctionEdit : AddFunctionEdit
    {
        protected override List<UserCommonFunction> GetUserCommonFunction()
        {
            return MobileServiceHelper.GetUserCommonFunctionForPad(this.Context);
        }
    }
}
