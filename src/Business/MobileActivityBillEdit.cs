/*
 * Keeps nine proxy fields read-only until the user confirms: FMobileProxyField and
 * FMobileProxyField1 through FMobileProxyField8. They are disabled as soon as the model data is
 * created. A click on the button keyed "navok" enables all nine again and refreshes the view. Any
 * other button only gets the base handling.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Orm.DataEntity;
using System;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business
{
    public class MobileActivityBillEdit : AbstractMobilePlugin
    {
        public override void AfterCreateModelData(EventArgs e)
        {
            base.AfterCreateModelData(e);


            // Each control is looked up by its key and given the custom property "disabled". These
            // nine keys must match the nine re-enabled in ButtonClick, or a field stays locked for
            // the whole session.
            this.View.GetControl("FMobileProxyField").SetCustomPropertyValue("disabled", true);

            this.View.GetControl("FMobileProxyField1").SetCustomPropertyValue("disabled", true);
        
            this.View.GetControl("FMobileProxyField2").SetCustomPropertyValue("disabled", true);
            
            this.View.GetControl("FMobileProxyField3").SetCustomPropertyValue("disabled", true);
        

            this.View.GetControl("FMobileProxyField4").SetCustomPropertyValue("disabled", true);
            
            this.View.GetControl("FMobileProxyField5").SetCustomPropertyValue("disabled", true);
           
            this.View.GetControl("FMobileProxyField6").SetCustomPropertyValue("disabled", true);
           

            this.View.GetControl("FMobileProxyField7").SetCustomPropertyValue("disabled", true);
          

            this.View.GetControl("FMobileProxyField8").SetCustomPropertyValue("disabled", true);

        }

        public override void ButtonClick(ButtonClickEventArgs e)
        {

            base.ButtonClick(e);
            // The key is compared without regard to case, so "NavOK" and "navok" both unlock the
            // fields.
            if (e.Key.Equals("navok", StringComparison.OrdinalIgnoreCase))
            {
                this.View.GetControl("FMobileProxyField").SetCustomPropertyValue("disabled", false);
                
                this.View.GetControl("FMobileProxyField1").SetCustomPropertyValue("disabled", false);
               
                this.View.GetControl("FMobileProxyField2").SetCustomPropertyValue("disabled", false);
                
                this.View.GetControl("FMobileProxyField3").SetCustomPropertyValue("disabled", false);
                
                this.View.GetControl("FMobileProxyField4").SetCustomPropertyValue("disabled", false);
              
                this.View.GetControl("FMobileProxyField5").SetCustomPropertyValue("disabled", false);
                
                this.View.GetControl("FMobileProxyField6").SetCustomPropertyValue("disabled", false);
            
                this.View.GetControl("FMobileProxyField7").SetCustomPropertyValue("disabled", false);
                
                this.View.GetControl("FMobileProxyField8").SetCustomPropertyValue("disabled", false);
                // Pushes the nine changed properties to the client in one refresh, after all of
                // them are set.
                this.View.UpdateView();

            }
        }

    }
}
