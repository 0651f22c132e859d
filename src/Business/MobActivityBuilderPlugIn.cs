/*
 * Gives two date fields on a mobile activity form a localized hint that shows while they are
 * empty. When the form builder creates each control, the base handling runs first. Then, for the
 * FStartDate or FEndDate control, a resource string is written into that control's "item" JSON
 * object under the empty-tip key.
 */
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.MobileControl.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.Metadata.EntityElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts.Mobile;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    [Description("活动编辑表单构建插件")]
    public class MobActivityBuilderPlugIn : AbstractDynamicWebFormBuilderPlugIn
    {
        /// <summary>
        /// Runs once per control being built, so each pass checks a single key.
        /// </summary>
        public override void CreateControl(CreateControlEventArgs e)
        {
            // The base handling runs before the item JSON is changed, so the hint is layered on
            // top of whatever the base produced.
            base.CreateControl(e);

            // The key match ignores case, so "fstartdate" also matches.
            if (StringUtils.EqualsIgnoreCase(e.ControlAppearance.Key, "FStartDate"))
            {
                // The control's JSON must hold an "item" entry that is a JSONObject; otherwise the
                // 'as' cast yields null.
                JSONObject item = e.Control.Get("item") as JSONObject;
                item.Put(KeyConst.EMPTYTIP, ResManager.LoadKDString("开始时间", "0021179030027474", SubSystemType.MOB));
            }
            // A key cannot equal both names, so at most one of the two branches runs for a given
            // control.
            if (StringUtils.EqualsIgnoreCase(e.ControlAppearance.Key, "FEndDate"))
            {
                JSONObject item = e.Control.Get("item") as JSONObject;
                item.Put(KeyConst.EMPTYTIP, ResManager.LoadKDString("结束时间", "0021179030027475", SubSystemType.MOB));
            }
        }
    }
}
