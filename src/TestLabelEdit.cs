/*
 * When the label keyed "FLable" is clicked, writes a localized success message into that same
 * field and refreshes the view so the new text appears. Clicks on other labels get only the base
 * handling.
 */
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.The3rdParty.MiPush;
using Kingdee.BOS.The3rdParty.MiPush.Options;
using Kingdee.BOS.Mobile.Report.ChartDataModel;
using System.ComponentModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
    /// <summary>
    /// 测试标签插件
    /// </summary>
    [Description("标签测试插件")]
    public class TestLabelEdit : AbstractMobilePlugin
    {
        public override void LabelClick(LabelClickEventArgs e)
        {
            base.LabelClick(e);

            // EqualsIgnoreCase compares the key without regard to case.
            if (e.Key.EqualsIgnoreCase("FLable"))
            {
                string lableClickMsg = ResManager.LoadKDString("标签点击成功！", "0021179030027330", SubSystemType.MOBILE);
                View.Model.SetValue("FLable", lableClickMsg);

                View.UpdateView();
            }
        }
    }
}
