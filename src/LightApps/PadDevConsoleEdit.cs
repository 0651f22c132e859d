/*
 * Shows the current user's common functions for pad as tiles in FMetroView and opens the matching
 * form on click. FillData, run after each bind, fetches the functions through the mobile service
 * helper, keeps them in _functions and makes one tile per function, keyed by its FunctionId. A
 * click finds the function with that id, ignoring case, and opens it as a list when ShowType is
 * "2", otherwise as a detail form. A null _functions or an unmatched id does nothing.
 */
using Kingdee.BOS.BusinessEntity.Mobile;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.FormPlugIn.PrintControl;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;

namespace Kingdee.BOS.Mobile.FormPlugIns.LightApps
{
    /// <summary>
    /// 平板开发主控台界面插件
    /// </summary>
    [Description("平板开发主控台界面插件")]
    public class PadDevConsoleEdit : AbstractMobilePlugin
    {
        private List<GridItem> _gridItems;
        private List<UserCommonFunction> _functions;

        public override void AfterBindData(EventArgs e)
        {
            FillData();
        }

        public override void MetroViewItemClick(MetroViewItemClickEventArgs e)
        {
            if (e.Key.EqualsIgnoreCase("FMetroView"))
            {
                if (_functions == null)
                {
                    return;
                }
                UserCommonFunction function = _functions.Where(t => t.FunctionId.EqualsIgnoreCase(e.ItemId)).FirstOrDefault();
                // A function without a FormId is ignored.
                if (function != null && function.FormId != null)
                {
                    DynamicFormShowParameter param = null;
                    // ShowType is compared as a string; null or any other value opens a detail
                    // form.
                    if (function.ShowType == "2")
                    {
                        param = new MobileListShowParameter();
                    }
                    else
                    {
                        param = new MobileShowParameter();
                    }
                    param.FormId = function.FormId;
                    this.View.ShowForm(param);
                }
            }
        }

        private void FillData()
        {
            _gridItems = new List<GridItem>();
            _functions = MobileServiceHelper.GetUserCommonFunctionForPad(this.Context);
            foreach (UserCommonFunction function in _functions)
            {
                GridItem item = new GridItem();//有app
                item.FKey = function.FunctionId;//number
                // The caption is built from the plain function name.
                item.FCaption = new LocaleValue(function.FunctionName);
                if (!string.IsNullOrWhiteSpace(function.AppIcon))
                {
                    // The icon is set only when AppIcon holds non-whitespace text; otherwise the
                    // GridItem keeps its default icon.
                    item.FIcon = function.AppIcon;
                }
                _gridItems.Add(item);
            }
            MetroView metroView = this.View.GetControl<MetroView>("FMetroView");
            metroView.SetItems(_gridItems);
        }
    }
}
