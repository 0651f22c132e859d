/*
 * Validator that throws an interaction exception with a fixed message on every Validate call,
 * without examining the entities or the context.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.Mobile.FormPlugIns.Demo
{
    public class ValidatorTest : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Kingdee.BOS.Context ctx)
        {
            throw new Core.Interaction.KDInteractionException("交互异常")
            {
                InteractionContext =
                    {
                        SimpleMessage = "交互异常"
                    }
            };
        }
    }
}
