/*
 * Pad variant of the metro console that swaps in the pad add-function form and the pad source of
 * common functions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// Pad Metro主控台界面插件
    /// </summary>
    [Description("Pad Metro主控台界面插件")]
    public class CorePadMetroEdit : CoreMetroConsoleEdit
    {
        /// <summary>
        /// + 常用功能 form（未设置前）
        /// </summary>
        protected override string AddFunctionFormId => "MOB_AddPadFunction";

        /// <summary>
        /// pad端设置常用功能
        /// </summary>
        /// <returns></returns>
        protected override List<UserCommonFunction> GetUserCommonFunction()
        {
            // Fed to the base FillData, so the same added-or-preset filter applies.
            return MobileServiceHelper.GetUserCommonFunctionForPad(this.Context);
        }
    }
}
