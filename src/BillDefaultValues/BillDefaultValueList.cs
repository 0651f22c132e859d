/*
 * List plug-in for default-value records. Double-clicking a row opens the
 * MOB_BillDefaultValueSetting popup with that row's primary key so the record can be edited. The
 * tbAdd button opens the same popup with no ID to create a new record. The list refreshes when the
 * popup returns.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues
{
	public class BillDefaultValueList : Kingdee.BOS.Core.List.PlugIn.AbstractListPlugIn
	{
		public override void ListRowDoubleClick(ListRowDoubleClickArgs e)
		{
			if(ListView.CurrentSelectedRowInfo == null )
            {
				return;
            }
			string id = ListView.CurrentSelectedRowInfo.PrimaryKeyValue;
			ShowWriteBackRuleDesignerForm(this.View, id, ReturnBack);
			// Cancelling stops the list's own double-click action, so only the popup opens.
			e.Cancel = true;
		}

		public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
		{
			if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbAdd"))
			{
				ShowWriteBackRuleDesignerForm(this.View, "", ReturnBack);
			}
		}

		public static void ShowWriteBackRuleDesignerForm(IDynamicFormView view, string id, Action<FormResult> callback)
		{
			DynamicFormShowParameter showParam = new DynamicFormShowParameter();
			showParam.FormId = "MOB_BillDefaultValueSetting";
			showParam.OpenStyle.ShowType = ShowType.Pop;
			// With no ID parameter, BillDefaultValueSettingEdit keeps its id at 0 and starts a new
			// record.
			if(!string.IsNullOrWhiteSpace(id))
            {
				showParam.CustomParams.Add("ID", id);
			}
			
			view.ShowForm(showParam, callback);
		}

		private void ReturnBack(FormResult e)
		{
			ListView.Refresh();
		}
	}
}
