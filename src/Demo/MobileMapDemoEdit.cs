/*
 * Mobile form plug-in that maps three button keys to client location actions and reports a located
 * position to the user. A button click queues a named action on the view with no arguments, and
 * AfterMobileClientLocated shows the reported address and coordinates as a notice.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class MobileMapDemoEdit : AbstractMobilePlugin
    {

        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // Keys are compared ignoring case, and any other key does nothing.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FLocate"))
            {
                this.View.AddAction("locate", null);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FStartLocate"))
            {
                this.View.AddAction("startLocate", null);
            }
            else if (StringUtils.EqualsIgnoreCase(e.Key, "FStopLocate"))
            {
                this.View.AddAction("stopLocate", null);
            }
        }

        public override void AfterMobileClientLocated(MobileClientLocatedEventArgs e)
        {
            this.View.ShowMessage(e.Addr + "(" + e.Longitude + "," + e.Latitude + ")", MessageBoxType.Notice);
        }
    }
}
