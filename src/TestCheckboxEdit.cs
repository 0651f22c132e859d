/*
 * Flips two check boxes, FCheckBox and FCheckBox1, each time the FButton button is clicked; any
 * other button reaches only the base handler.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Mobile.FormPlugIn;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns
{
	[Description("复选框开关插件")]
	public class TestCheckboxEdit : AbstractMobilePlugin
	{
		public override void AfterButtonClick(AfterButtonClickEventArgs e)
		{
			base.AfterButtonClick(e);
			if (StringUtils.EqualsIgnoreCase(e.Key, "FButton"))
			{
				// Convert.ToBoolean returns false for a null value, so an unset box becomes true
				// on its first click. Each box flips independently of the other.
				base.View.Model.SetValue("FCheckBox", !Convert.ToBoolean(base.View.Model.GetValue("FCheckBox")));
				base.View.Model.SetValue("FCheckBox1", !Convert.ToBoolean(base.View.Model.GetValue("FCheckBox1")));
			}
		}
	}
}
