/*
 * Declares an empty mobile form plugin that adds nothing to the AbstractMobilePlugin behaviour it
 * inherits.
 */
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;
using System.ComponentModel;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("小K机器人插件")]
    public class CloudXiaoKEdit : AbstractMobilePlugin
    {
        public CloudXiaoKEdit()
        {
        }
    }
}
