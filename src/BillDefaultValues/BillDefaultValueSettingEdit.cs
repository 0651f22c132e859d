/*
 * Edits one default-value record. The chosen bill type is opened as a new, empty bill inside the
 * FPanelBillDetail panel, and the fields the user fills in are saved as a JSON string into a
 * MOB_BillDefaultValues record. _pageId always names the bill currently embedded; ShowBillView
 * replaces it each time, and every lookup goes through it. When an existing record is edited, its
 * bill type and number are loaded first, but its stored JSON is applied only when FbtnDefaultValue
 * is clicked. After a successful save the returned record replaces _defaultValueObject, so later
 * saves update that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Newtonsoft.Json;

namespace Kingdee.BOS.Mobile.FormPlugIns.BillDefaultValues
{
	public class BillDefaultValueSettingEdit : AbstractDynamicFormPlugIn
	{
		private const string MOB_BillDefaultValues = "MOB_BillDefaultValues";

		/// <summary>
		/// Primary key from the ID custom parameter; 0 means a new record.
		/// </summary>
		private int _id;

		private BusinessInfo _defaultValueBusinessInfo;

		private DynamicObject _defaultValueObject;
		
		private string _pageId = string.Empty;

		public override void OnInitialize(InitializeEventArgs e)
		{
			if(e.Paramter.GetCustomParameter("ID") != null)
            {
				// Convert.ToInt32 throws if the parameter is not numeric.
				_id = Convert.ToInt32(e.Paramter.GetCustomParameter("ID"));
			}
			
		}
		
		public override void AfterCreateNewData(EventArgs e)
		{
			if (_id > 0)
            {
				BusinessInfo info = GetDefaultValueBusinessInfo();
				_defaultValueObject = BusinessDataServiceHelper.LoadSingle(base.Context, _id, info.GetDynamicObjectType(), null);
				if (_defaultValueObject != null)
				{
					string formId = _defaultValueObject["ObjectTypeId_Id"].ToString();
					this.Model.BeginIniti();
					this.Model.SetItemValueByID("FBillType", formId, -1);
					this.Model.SetValue("FBillNo", _defaultValueObject["BillNo"]);
					this.Model.EndIniti();
					// Opens the embedded bill for the stored bill type.
					this.ShowBillView(formId);
				}
			}
		}

		public override void AfterBindData(EventArgs e)
		{
			// The panel stays hidden until FbtnDefaultValue runs HideBarMenu, which shows it.
			View.GetControl("FPanelBillDetail").Visible = false;
			if(_id > 0)
            {
				// An existing record cannot change its bill type.
				View.GetControl("FBillType").Enabled = false;
			}
		}

		public override void DataChanged(DataChangedEventArgs e)
		{
			if (StringUtils.EqualsIgnoreCase(e.Key, "FBillType") && e.NewValue != null)
			{
				// Picking a bill type replaces the embedded bill with a new one of that type.
				ShowBillView(e.NewValue.ToString());
			}
		}

		public override void ButtonClick(ButtonClickEventArgs e)
		{
			if (StringUtils.EqualsIgnoreCase(e.Key, "FbtnDefaultValue"))
			{
				// Order matters: menus are hidden first, then stored values are applied, then
				// controls are disabled.
				BillDefaultValueHelper.HideBarMenu(View, _pageId);
				if (_defaultValueObject != null)
				{
					SetDefaultValues(_defaultValueObject);
				}
				BillDefaultValueHelper.SetFieldDisable(View, _pageId);
			}
		}

		public override void AfterBarItemClick(AfterBarItemClickEventArgs e)
		{
			if (StringUtils.EqualsIgnoreCase(e.BarItemKey, "tbSave"))
			{
				// There is nothing to save until a bill type has opened an embedded bill.
				if (string.IsNullOrWhiteSpace(_pageId))
				{
					return;
				}
				SaveMobDefaultValue();
			}
		}



		#region 工具函数
		private BusinessInfo GetDefaultValueBusinessInfo()
		{
			// The metadata is loaded once per plug-in instance and then reused.
			if (_defaultValueBusinessInfo == null)
			{
				_defaultValueBusinessInfo = ((FormMetadata)MetaDataServiceHelper.Load(base.Context, MOB_BillDefaultValues, true)).BusinessInfo;
			}
			return _defaultValueBusinessInfo;
		}
		
		private void ShowBillView(string formId)
		{
			IDynamicFormView billView = View.GetView(_pageId);
			if (billView != null)
			{	
				// The previous bill is closed so that only one bill occupies the panel.
				billView.Close();
				View.SendDynamicFormAction(billView);
			}
			// Each embedded bill gets a fresh page id, which all later lookups use.
			_pageId = Guid.NewGuid().ToString();
			BillShowParameter showParam = new BillShowParameter();
			showParam.FormId = formId;
			showParam.OpenStyle.ShowType = ShowType.InContainer;
			showParam.OpenStyle.TagetKey = "FPanelBillDetail";
			showParam.ParentPageId = View.PageId;
			showParam.PageId = _pageId;
			showParam.Status = OperationStatus.ADDNEW;
			View.ShowForm(showParam);
			View.GetControl("FPanelBillDetail").Visible = false;
			View.UpdateView("FPanelBillDetail");
		}

		private void SaveMobDefaultValue()
		{
			IDynamicFormView view = View.GetView(_pageId);
			if (view != null)
			{
				JSONObject jsonObj = new JSONObject();
				List<Field> fieldList = view.Model.BillBusinessInfo.GetFieldList();
				foreach (Field field in fieldList)
				{
					if (field != view.BillBusinessInfo.MainOrgField && BillDefaultValueHelper.IsCanSetDefaultValue(field))
					{
						object value = null;
						// Subentry fields keep a null value and so are never saved. Entry fields
						// are read from row 0 only.
						if (!(field.Entity is SubEntryEntity))
						{
							if (field.Entity is EntryEntity)
							{
								value = BillDefaultValueHelper.GetValue(view, field, 0);
							}
							else
							{
								value = BillDefaultValueHelper.GetValue(view, field);
							}
						}
						// Null, blank and zero-decimal values are left out. For example, a decimal
						// field showing 0 adds no key, while 5 is stored under the field key.
						if (value != null && !string.IsNullOrWhiteSpace(value.ToString()) && !BillDefaultValueHelper.IsZero(field, value))
						{
							jsonObj.Add(field.Key, value);
						}
					}
				}
				DoSaveMobDefaultValue(jsonObj.ToJSONString());
			}
		}

		
		private void DoSaveMobDefaultValue(string strDataObject)
		{
			if (string.IsNullOrWhiteSpace(strDataObject))
			{
				throw new ArgumentException("strDataObject");
			}
			BusinessInfo defaultValueBusinessInfo = GetDefaultValueBusinessInfo();
			if (_defaultValueObject == null)
			{
				// With no loaded record, a new one is created and the save inserts it.
				_defaultValueObject = new DynamicObject(defaultValueBusinessInfo.GetDynamicObjectType());
			}
			if (this.Model.GetValue("FBillType") != null)
			{
				_defaultValueObject["ObjectTypeId_Id"] = (this.Model.GetValue("FBillType") as DynamicObject)["Id"];
			}
			_defaultValueObject["BillNo"] = this.Model.GetValue("FBillNo");
		    _defaultValueObject["DefautlValue"] = strDataObject;
			IOperationResult operationResult = BusinessDataServiceHelper.Save(base.Context, defaultValueBusinessInfo, _defaultValueObject, null,"");
			if (operationResult.IsSuccess)
			{
				View.ShowMessage("保存成功。");
				// Keeping the saved entity makes the next save update it and shows the bill number
				// it was saved with.
				_defaultValueObject = operationResult.SuccessDataEnity.First();
				this.Model.SetValue("FBillNo", _defaultValueObject["BillNo"]);
				this.Model.DataChanged = false;
				View.GetControl("FBillType").Enabled = false;
			}
			else
			{
				// All validation messages are joined with ";" into one error.
				string errorMessage = string.Join(";", operationResult.ValidationErrors.Select((t) => t.Message));
				View.ShowErrMessage(errorMessage);
			}

		}

		private void SetDefaultValues(DynamicObject dataObject)
		{
			if (dataObject["DefautlValue"] != null)
			{
				string strValue = dataObject["DefautlValue"].ToString();
				//解析json
				JSONObject jsonData = JsonConvert.DeserializeObject<JSONObject>(strValue);
				// The stored values apply only when an embedded bill is open.
				IDynamicFormView view = View.GetView(_pageId);
				if (view != null)
				{
					BillDefaultValueHelper.DoSetDefaultValues(jsonData, view);
				}
			}
		}
		#endregion
	}
}
