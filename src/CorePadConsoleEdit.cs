/*
 * Pad variant of the console list: it loads only groups flagged for pad, uses the pad metro form
 * for the common row and the permission query, and always titles the common row with the default
 * text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    ///PAD主控台界面插件
    /// </summary>
    [Description("Pad主控台界面插件")]
    public class CorePadConsoleEdit : CoreConsoleEdit
    {
        protected override string MetroFormId => "MOB_CorePadMetroConsole";

        /// <summary>
        /// 获取pad端功能分组
        /// </summary>
        protected override void GetFuncGroups()
        {
            var dcs = BusinessDataServiceHelper.Load(Context, "MOB_PublishFuncGroup",
                null, OQLFilter.CreateHeadEntityFilter("FIsPad = '1'"));
            // Same mapping and Seq ordering as the base class, but only pad groups are loaded.
            var groups = dcs.Select(p => new PublishFuncGroup
            {
                Id = p["Id"].ToString(),
                Number = p["Number"].ToString(),
                Name = p["Name"] as LocaleValue,
                IsDefault = Convert.ToBoolean(p["IsDefault"]),
                Seq = int.Parse(p["Seq"].ToString())
            }).OrderBy(t => t.Seq).ToList();
            this._funcGroups = groups;
        }

        /// <summary>
        /// Never reads the user's console form, so UserFormId stays unset and the common row opens
        /// MetroFormId.
        /// </summary>
        protected override void SetMobileDefaultItem()
        {
            _listItem.Add(new ListViewGroupItem()
            {
                id = "group_common",
                text = ResManager.LoadKDString("常用功能", "0021004030025489", SubSystemType.MOB)
            });
        }
    }

}
