/*
 * Holds three plug-ins: an operation service plug-in that blocks its operation once, a bill
 * plug-in with an empty post-operation hook, and a mobile bill plug-in that shows a message after
 * saving.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class abc: Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// This counter is kept per instance, so the first BeginOperationTransaction call throws an
        /// interaction exception and later calls on the same instance pass through.
        /// </summary>
        int count = 0;
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            if (count == 0)
            {
                count += 1;
                throw new Kingdee.BOS.Core.Interaction.KDInteractionException("交互异常")
                {
                    InteractionContext =
                        {
                            SimpleMessage = "交互异常"
                        }
                };
            }
        }
    }
    public class abcedit: Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn
    {
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
        }
    }

    public class mobabcedit : AbstractMobileBillPlugin
    {
        public override void AfterDoOperation(AfterDoOperationEventArgs e)
        {
            base.AfterDoOperation(e);
        }

        public override void AfterSave(AfterSaveEventArgs e)
        {
            // Shown after each save on the mobile bill.
            this.View.ShowMessage("abc");
        }
    }
}
