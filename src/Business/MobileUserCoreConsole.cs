/*
 * Restricts the F7 lookup on the FObjectTypeId field to rows whose FMODELTYPEID is 1400, then
 * calls the base handler. Lookups on other fields pass through unchanged.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    public class MobileUserCoreConsole : AbstractBillPlugIn
    {
        public override void BeforeF7Select(BeforeF7SelectEventArgs e)
        {
            // The field key is compared without regard to case.
            if (StringUtils.EqualsIgnoreCase(e.FieldKey, "FObjectTypeId"))
            {
                // Throws InvalidCastException if the lookup's filter parameter is of another type.
                ListRegularFilterParameter p = (ListRegularFilterParameter)e.ListFilterParameter;
                // Assignment replaces any filter already set on the parameter rather than adding
                // to it.
                p.Filter = " FMODELTYPEID =1400 ";
            }
            base.BeforeF7Select(e);
        }
    }
}
