/*
 * Static helpers for the default-value setting form. They decide which bill fields may hold a
 * default, read a field's value in a storable form, write stored values back into an embedded bill
 * view, and hide menus and disable controls on that view. Reading and writing mirror each other:
 * base data is stored as its number and restored by number, and multi-language text is stored as a
 * plain string. Entry fields are read and written at row 0 only, and subentry fields are skipped
 * in both directions. Both UI methods find the embedded view by page id and send its changed state
 * to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Newtonsoft.Json;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues
{
	internal class BillDefaultValueHelper
	{
	    #region 校验和取值设置
		/// <summary>
		/// Image, business-flow, multi-select base data and multi-select assistant fields return
		/// false, and every other field type returns true. The same test picks the fields to save
		/// and the controls to disable, so the two stay consistent.
		/// </summary>
		internal static bool IsCanSetDefaultValue(Field field)
		{
			if (field is ImageField)
			{
				return false;
			}
			if (field is BusinessFlowField)
			{
				return false;
			}
			if (field is MulBaseDataField || field is MulAssistantField)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Pass row -1 for a header field and 0 for an entry field. The result is null when the
		/// field holds nothing, for example a base data field with no object selected.
		/// </summary>
		internal static object GetValue(IDynamicFormView billView, Field field, int row = -1)
		{
			object result = null;
			//基础资料类型的特殊处理
			if (field is BaseDataField)
			{
				BaseDataField baseDataField = field as BaseDataField;
				DynamicObject dataObj = billView.Model.GetValue(field, row) as DynamicObject;
				if (dataObj != null)
				{
					// The number is stored instead of the object so that SetFieldDefaultValue can
					// restore it with SetItemValueByNumber.
					result = dataObj[baseDataField.NumberProperty.PropertyName];
				}
			}
			else if (field is MultiLangTextField)
			{
				LocaleValue localeValue = billView.Model.GetValue(field, row) as LocaleValue;
				if (localeValue != null)
				{
					result = localeValue.ToString();
				}
			}
			else
			{
				result = billView.Model.GetValue(field, row);
			}
			return result;
		}

		/// <summary>
		/// Each key in jsonData is a field key. Keys that match no field on the bill, or that name
		/// a subentry field, are ignored.
		/// </summary>
		internal static void DoSetDefaultValues(JSONObject jsonData, IDynamicFormView billView)
		{
			foreach (KeyValuePair<string, object> item in jsonData)
			{
				Field field = billView.BillBusinessInfo.GetField(item.Key);
				if (field != null && !(field.Entity is SubEntryEntity))
				{
					if (field.Entity is EntryEntity)
					{
						// An empty entry gets one new row so that row 0 exists before the value is
						// written into it.
						int entryRowCount = billView.Model.GetEntryRowCount(field.Entity.Key);
						if (entryRowCount == 0)
						{
							billView.Model.CreateNewEntryRow(field.Entity.Key);
						}
						SetFieldDefaultValue(billView, field, item.Value, 0);
					}
					else
					{
						SetFieldDefaultValue(billView, field, item.Value);
					}
				}
			}
		}

		/// <summary>
		/// A base data value is converted with ToString, so it must not be null here.
		/// </summary>
		internal static void SetFieldDefaultValue(IDynamicFormView billView, Field field, object value, int rowIndex = -1)
		{
			if (field is BaseDataField)
			{
				billView.Model.SetItemValueByNumber(field.Key, value.ToString(), rowIndex);
			}
			else
			{
				billView.Model.SetValue(field.Key, value, rowIndex);
			}
		}
		/// <summary>
		/// Only decimal fields can count as zero; the &amp;&amp; stops Convert.ToDecimal from
		/// running for any other type. For example, a decimal value of 0.00 returns true, so
		/// SaveMobDefaultValue leaves it out.
		/// </summary>
		internal static bool IsZero(Field field, object value)
		{
			if (field is DecimalField && Convert.ToDecimal(value) == 0)
			{
				return true;
			}
			return false;
		}
		#endregion

		#region 关闭一些原有界面操作

		/// <summary>
		/// 隐藏一些界面按钮
		/// </summary>
		/// <param name="view">功能列表视图</param>
		/// <param name="pageId"></param>
		internal static void HideBarMenu(IDynamicFormView view, string pageId)
		{
			IDynamicFormView billView = view.GetView(pageId);
			if (billView != null)
			{
				BarDataManager barDataManager = billView.LayoutInfo.GetFormAppearance().Menu;
				HideBarItem(billView, barDataManager);
				// Entry and toolbar-control appearances each carry their own menu. Their items are
				// hidden through GetBarItem, keyed by the appearance key.
				IEnumerable<Appearance> subentryMenus = from t in billView.LayoutInfo.Appearances
					where t is EntryEntityAppearance || t is ToolBarCtrlAppearance
					select t;
				foreach (Appearance item in subentryMenus)
				{
					barDataManager = GetMenu(item);
					HideBarItem(billView, barDataManager, item.Key);
				}
				// Sends the child view's visibility changes to the client.
				view.SendAynDynamicFormAction(billView);
			}
			// The detail panel is made visible even when no view is found for pageId.
			view.GetControl("FPanelBillDetail").Visible = true;
		}
		
		/// <summary>
		/// 获取工具栏
		/// </summary>
		/// <param name="app"></param>
		/// <returns></returns>
		private static BarDataManager GetMenu(Appearance app)
		{
			if (app is EntryEntityAppearance)
			{
				return ((EntryEntityAppearance)app).Menu;
			}
			if (app is ToolBarCtrlAppearance)
			{
				return ((ToolBarCtrlAppearance)app).Menu;
			}
			return null;
		}

		/// <summary>
		/// 隐藏工具栏项
		/// </summary>
		/// <param name="billView"></param>
		/// <param name="menu"></param>
		/// <param name="pkey"></param>
		private static void HideBarItem(IDynamicFormView billView, BarDataManager menu, string pkey = "")
		{
			if (menu != null && billView != null)
			{
				foreach (BarItem barItem in menu.BarItems)
				{
					// An empty pkey stands for the form's main menu; otherwise pkey is the owning
					// appearance.
					if (string.IsNullOrWhiteSpace(pkey))
					{
						billView.GetMainBarItem(barItem.Key).Visible= false;
					}
					else
					{
						billView.GetBarItem(pkey, barItem.Key).Visible =  false;
					}
				}
			}
		}

		
		/// <summary>
		/// 禁用主组织及不可设置默认值的字段控件
		/// </summary>
		/// <param name="view"></param>
		/// <param name="pageId"></param>
		internal static void SetFieldDisable(IDynamicFormView view, string pageId)
		{
			IDynamicFormView billView = view.GetView(pageId);
			if (billView != null)
			{
				
				// The main organization is disabled as well as the fields that
				// IsCanSetDefaultValue rejects. SaveMobDefaultValue never stores the main
				// organization either.
				OrgField mainOrgField = billView.BillBusinessInfo.MainOrgField;
				if (mainOrgField != null)
				{
					billView.GetControl(mainOrgField.Key).Enabled = false;
				}
				List<Field> fieldList = billView.BillBusinessInfo.GetFieldList();
				foreach (Field field in fieldList)
				{
					if (!IsCanSetDefaultValue(field))
					{
						billView.GetControl(field.Key).Enabled = false;
					}
				}
				view.SendAynDynamicFormAction(billView);
			}
		}

		#endregion
	}


}
