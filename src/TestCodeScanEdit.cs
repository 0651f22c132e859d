/*
 * Scan test plug-in: any button click asks the client to scan a code, and the scanned text then
 * arrives in AfterCodeScan, which stores it in FCode.
 */
using System.ComponentModel;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.ShowParameter;
namespace Kingdee.BOS.Mobile.FormPlugIns
{
    [Description("扫描二维码测试插件")]
    public class TestCodeScanEdit : AbstractMobilePlugin
    {
        public override void AfterButtonClick(Core.DynamicForm.PlugIn.Args.AfterButtonClickEventArgs e)
        {
            //调用客户端扫描
            View.CodeScan();
        }

        /// <summary>
        /// The string argument is the scan result itself, written to FCode unchanged.
        /// </summary>
        public override void AfterCodeScan(string e)
        {
            //扫描结果返回
            this.Model.SetValue("FCode", e);
        }
    }
}
