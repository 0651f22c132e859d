/*
 * Runs a mobile list's filter page. It builds extra filter editors from the parent list's query
 * fields, puts earlier filter values back into them, and lets the user pick an organization scope.
 * On OK it writes everything back into the parent's FilterParameter. OnSetBusinessInfo and
 * OnSetLayoutInfo add the generated appearances to the page metadata and to the FFlowDetail
 * container; AfterCreateNewData then fills combo items, loads permitted organizations and binds
 * the saved rows. The scope is held in _organType and _filterOrganId, which ChangeOrganType, the
 * F8 organization picker and SetLabCustomOrgName keep in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata.FormElement;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Web.DynamicForm;
using Kingdee.BOS.Web.List;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;

namespace Kingdee.BOS.Mobile.FormPlugIns.ListFilter
{
	/// <summary>
	/// 移动单据列表过滤插件
	/// </summary>
	[Description("移动单据列表过滤插件")]
	public class ListFilterEdit : Kingdee.BOS.Mobile.PlugIn.AbstractMobilePlugin
	{
		//当前登录用户被授权的[单据操作权限]组织
		private List<long> _currAllowedOrganId = new List<long>();
		/// <summary>
		/// Parent list view, set in OnSetBusinessInfo or by the ListMSrcField getter; OnInitialize,
		/// BindFilterCondition and SetFilterParameter read it without checking for null.
		/// </summary>
		private MobileListView _parentFormView;

		//过滤参数
		private FilterParameter _filterParameter;

		/// <summary>
		/// Backing store for ListMSrcField, filled lazily from the parent list's first
		/// MobileListViewAppearance.
		/// </summary>
		private List<MSrcField> _listMSrcField;
		/// <summary>
		/// Business metadata returned to the framework, with the generated filter fields added.
		/// </summary>
		private BusinessInfo _myBusinessInfo;
		/// <summary>
		/// Layout returned to the framework, with the generated appearances added;
		/// BindFilterCondition looks up restored rows here by FieldSplitId.
		/// </summary>
		private LayoutInfo _myLayoutInfo;

		/// <summary>
		/// Current scope code: "1" current organization, "2" chosen organizations, "3" all
		/// permitted organizations. SetFilterParameter writes it back to the parent as
		/// FFilterOrgType.
		/// </summary>
		private string _organType;

		//组织类型过滤数据范围（当前组织，自选组织，所有组织）
		private List<long> _filterOrganId = new List<long>();

		//控件动态创建集合
		private List<ControlAppearance> _lstAppearance;

		//列表字段
		private List<MSrcField> ListMSrcField
		{
			// Lazy getter, so any caller can be first; it also sets _parentFormView as a side
			// effect.
			get
			{
				if (_listMSrcField == null)
				{
					_parentFormView = this.View.ParentFormView as MobileListView;
					// The result may be null when the list appearance defines no query fields;
					// BindFilterCondition and SetFilterParameter both test for that.
					_listMSrcField = GetMobileListQueryFields(_parentFormView);
				}
				return _listMSrcField;
			}
		}

		#region 事件

		/// <summary>
		/// 初始化设置
		/// </summary>
		/// <param name="e"></param>
		public override void OnInitialize(InitializeEventArgs e)
		{
			// Relies on _parentFormView already being set, by OnSetBusinessInfo or the
			// ListMSrcField getter.
			_filterParameter = _parentFormView.Model.FilterParameter;
			//未设置组织类型时，设置默认值
			if (!_parentFormView.OpenParameter.GetCustomParameters().ContainsKey("FFilterOrgType"))
			{
				// Default scope comes from the list appearance: AdvanceFilterOrganSet equal to 1
				// gives "3" (all organizations), any other value gives "1" (current organization).
				// Nothing is set when no MobileListViewAppearance named FList exists.
				var listAppearance = _parentFormView.LayoutInfo.GetAppearance("FList") as MobileListViewAppearance;
				if (listAppearance != null)
				{
					//當前組織=1 自選組織=2 所有組織=3
					_parentFormView.OpenParameter.SetCustomParameter("FFilterOrgType", listAppearance.AdvanceFilterOrganSet == 1 ? "3" : "1");
				}
			}

			//获取动态添加的控件外观
			var fields = this.View.LayoutInfo.GetFieldAppearances();
			// Marks each base data editor in this page's layout as a filter editor.
			foreach (var fApp in fields)
			{
				if (fApp is BaseDataFieldAppearance)
				{
					this.View.GetControl(fApp.Key).SetCustomPropertyValue("isFilterEditor", true);
				}
			}
		}

		/// <summary>
		/// 设置业务对象和单据业务对象
		/// </summary>
		/// <param name="e">设置业务对象参数</param>
		public override void OnSetBusinessInfo(SetBusinessInfoArgs e)
		{
			// The dynamic fields are added to the objects returned by CreateCopy, and those
			// objects are handed to the framework.
			_myBusinessInfo = Kingdee.BOS.Util.ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.BusinessInfo) as BusinessInfo;
			_myLayoutInfo = Kingdee.BOS.Util.ObjectUtils.CreateCopy(this.View.OpenParameter.FormMetaData.GetLayoutInfo()) as LayoutInfo;

			_parentFormView = this.View.ParentFormView as MobileListView;
			var listFilterService = new ListFilterService();
			// Builds one appearance per supported list query field. The same list is reused by
			// OnSetLayoutInfo and SetFilterParameter, so this must run before them.
			_lstAppearance = listFilterService.CreateFieldAppearance(_parentFormView, ListMSrcField);

			// 添加外观及字段到列表业务模型中
			foreach (var appearance in _lstAppearance)
			{
				// Only field appearances carry a Field to register; other appearance kinds are
				// only added to the layout.
				if (appearance is FieldAppearance)
				{
					_myBusinessInfo.Add(((FieldAppearance)appearance).Field);
				}
			}
			// Called after all fields are added, so the business info is initialized with the new
			// fields included.
			_myBusinessInfo.BeginInit();
			_myBusinessInfo.EndInit();

			e.BusinessInfo = _myBusinessInfo;
			// The same object serves as both the form and the bill business info, so the generated
			// fields resolve against it in either role.
			e.BillBusinessInfo = _myBusinessInfo;
		}

		/// <summary>
		/// 设置外观（添加外观，并添加到容器控件）
		/// </summary>
		/// <param name="e">设置外观参数</param>
		public override void OnSetLayoutInfo(SetLayoutInfoArgs e)
		{
			// Separate layout that holds only the generated appearances, used to populate the
			// container without re-adding the page's existing controls.
			var lstLayoutInfo = new LayoutInfo();
			// 添加外观
			foreach (var appearance in _lstAppearance)
			{
				_myLayoutInfo.Add(appearance);
				lstLayoutInfo.Add(appearance);
			}
			// The full layout (page plus generated appearances) becomes the page layout.
			e.LayoutInfo = _myLayoutInfo;
			// With no generated fields the container is left untouched.
			if (_lstAppearance.Count > 0)
			{
				//初始化Container
				var containerContorl = this.View.GetControl<Container>("FFlowDetail");
				containerContorl.AddControls(lstLayoutInfo);
			}
		}

		/// <summary>
		/// 缺省为多组织，单组织隐藏组织选择区块
		/// </summary>
		/// <param name="e"></param>
		public override void AfterBindData(EventArgs e)
		{
			// Hides the organization scope block when the context is single-organization or
			// standard edition, because the scope choice then has no effect for the user.
			if (!Context.IsMultiOrg || View.Context.IsStandardEdition())
			{
				//隐藏大组织过滤方式
				this.View.GetControl("FFlowFilterOrg").SetCustomPropertyValue("visible", false);
			}
		}

		/// <summary>
		/// 界面按钮点击事件
		/// </summary>
		/// <param name="e">按钮点击参数</param>
		public override void ButtonClick(ButtonClickEventArgs e)
		{
			// Upper-casing the key makes the button match case-insensitive.
			switch (e.Key.ToUpper())
			{
				// SetFilterParameter must run before the parameter is returned, otherwise the list
				// receives the old rows and filter string.
				case "FOK":
					//设置过滤参数
					SetFilterParameter();
					//返回列表界面，关闭当前界面
					this.View.ReturnToParentWindow(_filterParameter);
					this.View.Close();
					break;

				// Closes without returning anything, so the parent keeps its existing filter.
				case "FCLOSE":
					this.View.Close();
					break;
			}
		}

		/// <summary>
		/// 更新值之前
		/// </summary>
		/// <param name="e"></param>
		public override void BeforeUpdateValue(BeforeUpdateValueEventArgs e)
		{
			// Rejects an empty scope value, so the combo always keeps one of "1", "2" or "3" and
			// DataChanged never sees an empty code.
			if (StringUtils.EqualsIgnoreCase(e.Key, "FFilterOrgType") && e.Value.Equals(""))
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// 数据改变插件
		/// </summary>
		/// <param name="e"></param>
		public override void DataChanged(DataChangedEventArgs e)
		{
			if (StringUtils.EqualsIgnoreCase(e.Key, "FFilterOrgType"))
			{
				_filterOrganId.Clear();
				// A scope change drops any earlier organization selection. Choosing "2" starts
				// with an empty list and the placeholder label until the picker returns.
				ChangeOrganType(e.NewValue.ToString());
			}
		}

		/// <summary>
		/// 创建新数据完成事件
		/// </summary>
		/// <param name="e">创建数据事件参数</param>
		public override void AfterCreateNewData(EventArgs e)
		{
			// InitData must come first: it fills _currAllowedOrganId, which ChangeOrganType copies
			// for scope "3", and adds the combo items that BindFilterCondition then sets.
			InitData();
			BindFilterCondition();
			this.View.AddCustomStylesheet("../xmobile/static/assets/css/themes/blue/k3cloudmobile.filter.css", "ListFilterEdit");
		}

		/// <summary>
		/// 标签点击插件
		/// </summary>
		/// <param name="e"></param>
		public override void LabelClick(Mobile.PlugIn.Args.LabelClickEventArgs e)
		{
			// Both the name label and the F8 icon open the organization picker. ChangeOrganType
			// disables postback on the name label for scope "1".
			if (StringUtils.EqualsIgnoreCase(e.Key, "FLabCustomOrgName") || StringUtils.EqualsIgnoreCase(e.Key, "FLabCustomOrgF8"))
			{
				MobileListShowParameter formParameter = new MobileListShowParameter();
				formParameter.FormId = "MOB_F8List";
				formParameter.ParentPageId = this.View.PageId;
				formParameter.SyncCallBackAction = true;
				formParameter.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.Mobile_Bom_Mall;
				formParameter.Width = 280;
				formParameter.Height = 480;
				formParameter.OffsetStyle = "r";
				formParameter.CustomParams.Add("showFilterRow", "true");
				formParameter.CustomParams.Add("IsMultiSelect", "true");
				formParameter.CustomParams.Add("FormId", "ORG_Organizations");
				formParameter.MultiSelect = true;
				formParameter.IsLookUp = true;
				// The picker only offers organizations the user is permitted for; for example,
				// allowed ids 100 and 200 give " FORGID in(100,200) ".
				formParameter.ListFilterParameter.Filter = string.Format(" FORGID in({0}) ", string.Join(",", _currAllowedOrganId));
				this.View.ShowForm(formParameter, result =>
				{
					object returnData = result.ReturnData;
					if (returnData is ListSelectedRowCollection)
					{
						_filterOrganId.Clear();
						ListSelectedRowCollection listSelectedRowCollection = (ListSelectedRowCollection)returnData;
						string firstOrgName = "";
						// Only a single selection passes its name; with several, an empty name
						// makes SetLabCustomOrgName show the count instead.
						if (listSelectedRowCollection.Count == 1)
						{
							firstOrgName = listSelectedRowCollection[0].Name;
						}
						// Replaces the previous selection with the picked rows' primary keys.
						listSelectedRowCollection.ToList().ForEach(p => _filterOrganId.Add(Convert.ToInt64(p.PrimaryKeyValue)));
						SetLabCustomOrgName(firstOrgName);
					}
					else if (returnData != null && returnData.Equals("Clear"))
					{
						_filterOrganId.Clear();
						SetLabCustomOrgName("");
					}
				});
			}
		}

		/// <summary>
		/// 列表过滤前自定义基础资料F7选择参数
		/// </summary>
		/// <param name="e"></param>
		public override void BeforeFilterGridF7Select(BeforeFilterGridF7SelectEventArgs e)
		{
			if (e.CommonFilterModel == null)
			{
				// Falls back to the parent list's filter model when the event does not supply one.
				e.CommonFilterModel = (ICommonFilterModel)((MobileListView)this.View.ParentFormView).GetFilterModel();
			}
			if (e.CommonFilterModel != null)
			{
				string useOrgIds = "";
				// With no organizations chosen, lookups use the login organization; otherwise the
				// chosen ids are joined, e.g. 100 and 200 give "100,200".
				if (_filterOrganId.Count == 0)
				{
					useOrgIds = View.Context.CurrentOrganizationInfo.ID.ToString();
				}
				else
				{
					useOrgIds = string.Join(",", _filterOrganId);
				}
				IFilterField filterField = e.CommonFilterModel.GetFilterField(e.Key);
				if (filterField != null)
				{
					Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField baseDataField = ((Kingdee.BOS.Core.CommonFilter.FilterLookUpField)filterField).LookUpField as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField;
					// Only base data whose strategy type passes CheckOrgSeprStrategyType is
					// scoped. UseOrgId is set to "0" and the organization list is passed in
					// MutilListUseOrgId.
					if (baseDataField != null && baseDataField.LookUpObject != null && Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField.CheckOrgSeprStrategyType(baseDataField.LookUpObject.StrategyType))
					{
						ListShowParameter listShowParameter = (ListShowParameter)e.DynamicFormShowParameter;
						listShowParameter.CustomParams["UseOrgId"] = "0";
						listShowParameter.CustomParams["MutilListUseOrgId"] = useOrgIds;
					}
				}
			}
		}

		#endregion 事件

		#region 私有方法

		/// <summary>
		/// 设置控制显示或者隐藏
		/// </summary>
		/// <param name="key"></param>
		/// <param name="isVisible"></param>
		private void SetVisible(string key, bool isVisible)
		{
			// Visibility is set through the control's inline display style: an empty value shows
			// it and "none" hides it.
			JSONObject styleItems = new JSONObject();
			styleItems.Put("display", isVisible ? "" : "none");
			this.View.GetControl(key).SetCustomPropertyValue("styleItems", styleItems);
		}

		/// <summary>
		/// 设置自定义组织名称
		/// </summary>
		/// <param name="firstOrgName"></param>
		private void SetLabCustomOrgName(string firstOrgName = "")
		{
			// Label HTML by selection count: zero shows the placeholder prompt, more than one
			// shows the count, and exactly one shows the organization name.
			string labTxt = $"<span class='no-selected'>{ResManager.LoadKDString("请选择组织", "00215424030037561", SubSystemType.BOS, new object[0])}</span>";
			if (_filterOrganId.Count > 1)
			{
				string count = $"<span class='selected-count'>{_filterOrganId.Count}</span>";
				// For example, three chosen organizations put "<span
				// class='selected-count'>3</span>" into the localized "selected {0}" text.
				labTxt = $"{string.Format(ResManager.LoadKDString("已选 {0} 个", "00215424030037562", SubSystemType.BOS, new object[0]), count)}";
			}
			else if (_filterOrganId.Count == 1)
			{
				string orgName = firstOrgName;
				// When no name was passed in, as after a restore, the single organization's name
				// is read from the loaded record.
				if (string.IsNullOrWhiteSpace(orgName))
				{
					var org = GetOrgan(_filterOrganId[0].ToString());
					orgName = org["Name"].ToString();
				}
				labTxt = orgName;
			}
			this.View.GetControl("FLabCustomOrgName").SetCustomPropertyValue("html", labTxt);
		}

		/// <summary>
		/// 改变org类型
		/// </summary>
		/// <param name="orgType"></param>
		/// <param name="orgIds"></param>
		private void ChangeOrganType(string orgType, List<long> orgIds = null)
		{
			// Always rebuilds _filterOrganId from scratch, so callers need not clear it first.
			_organType = orgType;
			string orgName = "";
			_filterOrganId.Clear();
			// Scope "3" uses every permitted organization and hides the custom block, since there
			// is nothing to pick.
			if (_organType == "3")
			{
				_filterOrganId.AddRange(_currAllowedOrganId);
				SetVisible("FFlowCustomOrg", false);
			}
			else
			{
				SetVisible("FFlowCustomOrg", true);
				// Scope "1" fixes the list to the login organization, hides the F8 icon and
				// disables postback on the name label so it cannot open the picker.
				if (_organType == "1")
				{
					_filterOrganId.Add(this.View.Context.CurrentOrganizationInfo.ID);
					orgName = this.View.Context.CurrentOrganizationInfo.Name;
					SetVisible("FLabCustomOrgF8", false);
					this.View.GetControl("FLabCustomOrgName").SetCustomPropertyValue("disabledPostBack", true);
				}
				else
				{
					// Any other code shows the picker and starts from orgIds; BindFilterCondition
					// passes the previously saved IsolationOrgList here.
					if (orgIds != null)
					{
						_filterOrganId.AddRange(orgIds);
					}
					SetVisible("FLabCustomOrgF8", true);
					this.View.GetControl("FLabCustomOrgName").SetCustomPropertyValue("disabledPostBack", false);
				}
			}
			// orgName is only non-empty for scope "1"; otherwise the label is derived from the
			// selection count.
			SetLabCustomOrgName(orgName);
		}

		/// <summary>
		/// 初始化数据
		/// </summary>
		private void InitData()
		{
			// Loaded before any scope is applied, because scope "3" and the picker filter both
			// read this list.
			_currAllowedOrganId = GetBillPermissionOrg();
			//過濾條件 自定義
			var filterSource = new List<EnumItem>();
			filterSource.Add(new EnumItem() { EnumId = "1", Value = "1", Seq = 1, Caption = new LocaleValue(ResManager.LoadKDString("自定义", "00215424030037563", SubSystemType.BOS, new object[0])) });
			// The filter scheme combo gets a single "custom" entry.
			var filterSchema = this.View.GetControl<ComboFieldEditor>("FFilterSchema");
			filterSchema.SetComboItems(filterSource);
			// 過濾條件 組織隔離字段
			var enumItems = new List<EnumItem>();
			// Item values match the codes used by ChangeOrganType, BindFilterCondition and
			// OnInitialize's default.
			enumItems.Add(new EnumItem() { EnumId = "1", Value = "1", Seq = 1, Caption = new LocaleValue(ResManager.LoadKDString("当前组织", "00215424030037564", SubSystemType.BOS, new object[0])) });
			enumItems.Add(new EnumItem() { EnumId = "2", Value = "2", Seq = 2, Caption = new LocaleValue(ResManager.LoadKDString("自选组织", "00215424030037565", SubSystemType.BOS, new object[0])) });
			enumItems.Add(new EnumItem() { EnumId = "3", Value = "3", Seq = 3, Caption = new LocaleValue(ResManager.LoadKDString("所有组织", "00215424030037566", SubSystemType.BOS, new object[0])) });
			var orgIsoField = this.View.GetControl<ComboFieldEditor>("FFilterOrgType");
			orgIsoField.SetComboItems(enumItems);
		}

		/// <summary>
		/// 绑定过滤条件
		/// </summary>
		private void BindFilterCondition()
		{
			// Without list query fields there is nothing to restore, and the organization scope
			// controls are also left at their design-time state.
			if (ListMSrcField == null)
			{
				return;
			}
			//初始化可见
			SetVisible("FFlowCustomOrg", false);
			//组织类型赋初始值
			_organType = "1";
			// A scope saved by an earlier OK, or defaulted in OnInitialize, overrides the "1"
			// fallback.
			if (_parentFormView.OpenParameter.GetCustomParameters().ContainsKey("FFilterOrgType"))
			{
				//当前組織=1 自選組織=2 所有組織=3
				_organType = _parentFormView.OpenParameter.GetCustomParameter("FFilterOrgType").ToString();
			}
			//设置组织类型控件值
			this.View.Model.SetValue("FFilterOrgType", _organType);
			// Restores the saved organization list; it only survives for scope "2", because "1"
			// and "3" rebuild it.
			ChangeOrganType(_organType, _filterParameter.IsolationOrgList);
			// Only rows this page created (MobileFilterRow) are restored; other filter rows in the
			// parameter are left alone.
			var filters = _filterParameter.FilterRows.Where(row => row is MobileFilterRow);
			foreach (var filter in filters)
			{
				MobileFilterRow filterRow = (MobileFilterRow)filter;
				// Rows whose field is no longer in the layout are skipped.
				var srcAp = _myLayoutInfo.GetFieldAppearance(filterRow.FieldSplitId);
				if (srcAp != null)
				{
					if (srcAp is BaseDataFieldAppearance)
					{
						//绑定数据至Model，防止单据界面在操作过程中，造成过滤条件中的基础资料等字段值丢失
						if (filterRow.SelectObject != null)
						{
							var baseDataField = srcAp.Field as BaseDataField;
							var dyObj = filterRow.SelectObject as DynamicObject;
							if (dyObj != null)
							{
								if (srcAp.Field is EditBaseDataField)
								{
									var editBaseDataField = srcAp.Field as EditBaseDataField;
									// 编码/名称处理
									editBaseDataField.TextDynamicProperty.SetValue(this.Model.DataObject, filterRow.Value);
									var editBaseNameField = editBaseDataField.NameProperty.PropertyName;
									if (dyObj.Contains(editBaseNameField) && !StringUtils.EqualsIgnoreCase(Convert.ToString(dyObj[editBaseNameField]), filterRow.Value))
									{
										dyObj[editBaseNameField] = filterRow.Value;
									}
								}
								// Both the reference id and the full object are set, so the field
								// shows the record and keeps its key.
								baseDataField.RefIDDynamicProperty.SetValue(this.Model.DataObject, dyObj["id"]);
								baseDataField.DynamicProperty.SetValue(this.Model.DataObject, dyObj);
							}
						}
					}
					else
					{
						// Plain fields take the saved text value through the model.
						this.Model.SetValue(filterRow.FieldSplitId, filterRow.Value);
					}
				}
			}
		}

		/// <summary>
		/// 设置过滤参数
		/// </summary>
		private void SetFilterParameter()
		{
			// Writes the current organization selection to IsolationOrgList.
			if (_filterOrganId != null)
			{
				_filterParameter.IsolationOrgList = _filterOrganId;
			}
			// Saving the scope on the parent lets BindFilterCondition reopen the page with the
			// same choice.
			_parentFormView.OpenParameter.SetCustomParameter("FFilterOrgType", _organType);
			if (ListMSrcField != null && ListMSrcField.Count > 0)
			{
				// Earlier rows from this page are removed first so repeated confirmations do not
				// accumulate duplicates.
				_filterParameter.FilterRows.RemoveAll(row => row is MobileFilterRow);
				var filterObject = CreateFilterObject();
				// Rows are built in ZOrderIndex order, which for split fields puts the _1 part
				// before the _2 part.
				_lstAppearance.Where(ap => ap is FieldAppearance).OrderBy(ap => ap.ZOrderIndex).ToList().ForEach(ap =>
				 {
					 var filterRow = new MobileFilterRow();
					 var fieldAp = (FieldAppearance)ap;
					 // Appearances with no matching filter field in the source bill produce no
					 // row.
					 filterRow.FilterField = filterObject.FilterFieldList.Find(r => EqualsFilterField(r, fieldAp));
					 if (filterRow.FilterField != null)
					 {
						 var fieldSplitId = fieldAp.Field.Key;
						 filterRow.CompareType = GetCompareType(filterRow.FilterField, filterObject, fieldAp);
						 filterRow.FieldSplitId = fieldSplitId;
						 //如果已选择了值，那么替换过滤条件值
						 var selectObj = this.Model.GetValue(fieldSplitId);
						 filterRow.SelectObject = selectObj;
						 if (ap is EditBaseDataFieldAppearance)
						 {
							 // Editable base data is filtered by its typed text, read from the
							 // property name plus "_Text".
							 var srcFieldName = fieldAp.Field.PropertyName + "_Text";
							 selectObj = this.Model.DataObject[srcFieldName];
						 }
						 else if (ap is AssistantFieldAppearance && selectObj != null)
						 {
							 // Assistant data is filtered by its FDataValue rather than the whole
							 // object.
							 selectObj = ((DynamicObject)selectObj)["FDataValue"];
						 }
						 //设置已输入的值
						 if (selectObj != null && selectObj.ToString() != "")
						 {
							 filterRow.Value = selectObj.ToString();
							 _filterParameter.FilterRows.Add(filterRow);
						 }
					 }
				 });
				// All rows are combined, including non-mobile rows kept from before, and SQL is
				// built from them; DateTime.Now is passed as the reference time for date
				// conditions.
				filterObject.FilterRows.AddRange(_filterParameter.FilterRows);
				string filterString = filterObject.GetFilterSQLString(_parentFormView.Context, DateTime.Now);
				_filterParameter.FilterString = filterString;
			}
		}

		/// <summary>
		/// 创建过滤对象
		/// </summary>
		/// <returns></returns>
		private FilterObject CreateFilterObject()
		{
			// Builds the filter definition from the parent's source bill, not from this page's
			// generated fields.
			var filterObject = new FilterObject();
			var context = _parentFormView.Context;
			var srcFormMetaData = this._parentFormView.OpenParameter.SrcBillFormMetaData;
			filterObject.FilterMetaData = FormMetaDataCache.GetCachedFilterMetaData(context);
			// Returns null when the parent has no source bill metadata.
			if (srcFormMetaData == null)
			{
				return null;
			}
			var qureyInfo = new QueryInfo(srcFormMetaData.BusinessInfo);
			LayoutInfo layoutInfo = srcFormMetaData.GetLayoutInfo();
			foreach (SelectField sf in qureyInfo.SelectFields)
			{
				if (sf is SelectFlexField)
				{
					continue;
				}
				string fieldId = StringUtils.GetString(sf.Key, 1, ".");
				var fieldAp = layoutInfo.GetFieldAppearance(fieldId);
				if (fieldAp == null)
				{
					continue;
				}
				// Only header and sub-header fields are offered; fields on other entities are
				// skipped.
				if (!(fieldAp.Field.Entity is HeadEntity) && !(fieldAp.Field.Entity is SubHeadEntity))
				{
					continue;
				}
				// Uses the same support check as ListFilterService, so the filter fields match the
				// generated editors.
				if (!ListFilterService.Support(fieldAp.Field))
				{
					continue;
				}
				Kingdee.BOS.Core.CommonFilter.FilterField filterField;
				// Lookup fields keep their lookup field and display field name, which
				// BeforeFilterGridF7Select later reads through FilterLookUpField.
				if (sf is SelectLookUpField)
				{
					filterField = new FilterLookUpField();
					((FilterLookUpField)filterField).LookUpField = ((SelectLookUpField)sf).LookUpField;
					((FilterLookUpField)filterField).SrcFieldName = ((SelectLookUpField)sf).DispalyFieldName;
				}
				else
				{
					filterField = new Kingdee.BOS.Core.CommonFilter.FilterField();
				}
				filterField.Caption = sf.Caption;
				filterField.FieldName = sf.Key;
				filterField.EntityKey = sf.EntityTable.Key;
				filterField.FieldType = sf.FieldType;
				// The field's ConditionType sets the compare group, which decides the compare
				// types it offers.
				filterField.CompareGroupID = fieldAp.Field.ConditionType;
				filterField.Editor = fieldAp.CreateFilterEditorControl();
				filterObject.AddField(filterField);
			}
			filterObject.SetSelectEntity("");
			return filterObject;
		}

		/// <summary>
		/// Matches a generated editor to a filter field by field name, ignoring case. For a split
		/// field, the "_{ZOrderIndex}" suffix is cut off first, e.g. "FDate_1" matches "FDate".
		/// </summary>
		private bool EqualsFilterField(Kingdee.BOS.Core.CommonFilter.FilterField filterField, FieldAppearance fieldAp)
		{
			string filterFieldName = filterField.FieldName;
			string listFieldName = fieldAp.Field.FieldName;
			if (ListFilterService.SplitFieldCount(fieldAp) == 2)
			{
				listFieldName = listFieldName.Substring(0, listFieldName.LastIndexOf($"_{fieldAp.ZOrderIndex}"));
			}
			return StringUtils.EqualsIgnoreCase(filterFieldName, listFieldName);
		}

		/// <summary>
		/// Picks the compare type for a row. A split field tries "39" for part 1 and "16" for the
		/// other part; a single field tries "17".
		/// </summary>
		private CompareType GetCompareType(Kingdee.BOS.Core.CommonFilter.FilterField filterField, FilterObject filterObject, FieldAppearance fieldAp)
		{
			CompareType compareType = null;
			var compareId = "29";
			if (ListFilterService.SplitFieldCount(fieldAp) == 2)
			{
				compareId = fieldAp.ZOrderIndex.ToString() == "1" ? "39" : "16";
				compareType = filterField.CompareType.FirstOrDefault(o => StringUtils.EqualsIgnoreCase(o.Id, compareId));
			}
			else
			{
				compareType = filterField.CompareType.FirstOrDefault(o => StringUtils.EqualsIgnoreCase(o.Id, "17"));
			}
			// If the preferred id is not offered, the field's DefaultCompareID is used when set,
			// otherwise compareId. For a single field that is still "29", because compareId only
			// changes for split fields.
			if (compareType == null)
			{
				compareId = string.IsNullOrWhiteSpace(filterField.DefaultCompareID) ? compareId : filterField.DefaultCompareID;
				compareType = filterObject.FilterMetaData.GetCompareTypesByID(compareId);
			}
			return compareType;
		}

		/// <summary>
		/// 获取移动列表的查询字段
		/// </summary>
		/// <param name="formView">业务单据界面</param>
		/// <returns></returns>
		private List<MSrcField> GetMobileListQueryFields(IDynamicFormView formView)
		{
			// Reads the query fields from the first MobileListViewAppearance in the parent form's
			// list layout.
			var mobileBillForm = (MobileBillForm)(formView.BusinessInfo.GetForm());
			var mobileListViewAps = mobileBillForm.ListLayoutInfo.Appearances.Where(p => p is MobileListViewAppearance).Select(p => (MobileListViewAppearance)p);
			var mobileListViewAp = mobileListViewAps.FirstOrDefault();
			return mobileListViewAp.MobileListQueryFields;
		}

		/// <summary>
		/// Loads one ORG_Organizations record by id; the first match is returned, or null when none
		/// is found.
		/// </summary>
		private DynamicObject GetOrgan(string orgId)
		{
			var filter = OQLFilter.CreateHeadEntityFilter($"FORGID={orgId}");
			return BusinessDataServiceHelper.Load(this.View.Context, "ORG_Organizations", null, filter).FirstOrDefault();
		}

		/// <summary>
		/// 获取当前登录用户被授权的[单据操作权限]组织
		/// </summary>
		/// <returns></returns>
		private List<long> GetBillPermissionOrg()
		{
			// Stays empty when the parent is not a MobileListView.
			var result = new List<long>();
			var listView = this.View.ParentFormView as MobileListView;
			if (listView != null)
			{
				var filterString = string.Empty;
				var entityBusinessInfo = listView.SrcBillBusinessInfo;
				var filterModel = (Kingdee.BOS.Core.CommonFilter.ICommonFilterModel)listView.GetFilterModel();
				//得到使用的组织范围
				if (filterModel.IsUseOrgFilter(out filterString, entityBusinessInfo, null))
				{
					var form = entityBusinessInfo.GetForm();
					var businessObject = new BusinessObject { Id = form.Id, PermissionControl = form.SupportPermissionControl, SubSystemId = form.SubsysId };
					//得到当前操作权限组织
					result = PermissionServiceHelper.GetPermissionOrg(this.Context, businessObject, "6e44119a58cb4a8e86f6c385e14a17ad");
				}
				else
				{
					//得到用户可使用的所有业务组织
					var lstOrg = PermissionServiceHelper.GetUserOrg(View.Context);
					// Only the ids are kept, matching the long lists used for scope "3" and the
					// picker filter.
					result = lstOrg.Select(p => p.Id).ToList();
				}
			}
			return result;
		}
		#endregion 私有方法
	}
}
