using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity.Menu;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.FieldElement;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.ServiceHelper;
using Kingdee.BOS.Mobile.Web;
using Kingdee.BOS.Model.List;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Mobile.FormPlugIns.Business {
	/// <summary>
	/// Lookup list for filling a parent form field with base records. Choices are tracked across
	/// pages in _returnCollection and mirrored into the view session so the "selected rows"
	/// sub-list, which is another instance of this plugin, can read and edit them.
	/// </summary>
	public class F8BaseList : AbstractMobileListPlugin {
		private ListSelectedRowCollection _returnCollection = new ListSelectedRowCollection();

		/// <summary>
		/// Zero-based row positions on the current page only, while RowKey is one-based. A row with
		/// RowKey 3 is stored as 2. These must be rebuilt whenever the page changes.
		/// </summary>
		private List<int> _selectRowIndex = new List<int>();

		private const string SN_SELECTED_COLLECTION = "SN_SELECTED_COLLECTION";

		private const string BT_CLEAR = "Clear";

		private const string BT_CLOSE = "Close";

		private const string BT_SELECTED_ROWS = "SelectedRows";

		private const string LAB_SELECTED_COUNT = "已选（{0}）";

		private bool _isMultiSelect;

		private bool _isSelectedRowList;

		/// <summary>
		/// Set only from MobileServiceHelper.IsNewClient(). When it is false, every
		/// selection-tracking method returns early, and the OK button falls back to the view's own
		/// SelectedRowsInfo.
		/// </summary>
		private bool _hasSelected;

		public override void ListInitialize(ListInitializeEventArgs e) {
			if (base.View.OpenParameter.GetCustomParameter("ParentFormId") != null) {
				((ListModel)ListModel).ParentFormId = base.View.OpenParameter.GetCustomParameter("ParentFormId").ToString();
			}

			base.ListInitialize(e);
		}

		public override void PrepareFilterParameter(FilterArgs e) {
			if (base.View.OpenParameter.IsShowApproved && base.View.SrcBillBusinessInfo.GetField("FDocumentStatus") != null) {
				e.AppendQueryFilter("FDocumentStatus = 'C'");
			}

			if (base.View.OpenParameter.IsShowUsed && base.View.SrcBillBusinessInfo.GetField("FFORBIDSTATUS") != null) {
				e.AppendQueryFilter("FFORBIDSTATUS='A'");
			}
		}

		/// <summary>
		/// IsInitData is set on both the open parameter and any already existing view with this
		/// page id. This makes the first OnEntityRefresh preselect the parent's current values,
		/// whichever parameter object the view ends up reading.
		/// </summary>
		public override void PreOpenForm(PreOpenFormEventArgs e) {
			e.OpenParameter.SetCustomParameter("IsInitData", 1);
			IDynamicFormView view = e.ParentView.GetView(e.OpenParameter.PageId);

			if (view != null) {
				view.OpenParameter.SetCustomParameter("IsInitData", 1);
			}

			if (e.OpenParameter.GetCustomParameter("IsMultiSelect") != null) {
				_isMultiSelect = Convert.ToBoolean(e.OpenParameter.GetCustomParameter("IsMultiSelect"));
			}

			if (e.OpenParameter.GetCustomParameter("isSelectedRowList") != null) {
				_isSelectedRowList = Convert.ToBoolean(e.OpenParameter.GetCustomParameter("isSelectedRowList"));
			}
		}

		/// <summary>
		/// When the list control already defines tab menus, only the control styling is applied.
		/// The bottom menu JSON below is built only for lists without tab menus.
		/// </summary>
		public override void AfterBindData(EventArgs e) {
			List<BaseTabMenu> tabMenuValue = ((MobileMenuBaseAppearance)(MobileListViewAppearance)((IDynamicFormView)base.View).GetControl("FList").ControlAppearance).TabMenuValue;
			bool hasMenus = tabMenuValue != null && tabMenuValue.Count > 0;
			InitControlStatus(hasMenus);

			if (hasMenus) {
				return;
			}

			JSONObject json = new JSONObject();
			JSONArray buttons = new JSONArray();
			JSONObject button = new JSONObject();

			if (_isMultiSelect) {
				button.Add("key", "navok");
				button.Add("name", ResManager.LoadKDString("返回数据", "0025534000007705", SubSystemType.BOS));
				button.Add("backcolor", "#4598F0");
				button.Add("fontcolor", "#FFFFFF");
				button.Add("type", "click");
				buttons.Add(button);

				if (_hasSelected) {
					button = new JSONObject();
					button.Add("key", "SelectedRows");
					// The count starts at 0 here and is rewritten later through buttonMenusProp by
					// SetSelectedRowCountAction.
					button.Add("name", string.Format("已选（{0}）", 0));
					button.Add("fontcolor", "#3F3F3F");
					button.Add("backcolor", "#FFFFFF");
					button.Add("type", "click");
					buttons.Add(button);
				}
			}

			button = new JSONObject();
			button.Add("key", "Close");
			button.Add("name", ResManager.LoadKDString("关闭", "0025534000007707", SubSystemType.BOS));
			button.Add("fontcolor", "#3F3F3F");
			button.Add("backcolor", "#FFFFFF");
			button.Add("type", "click");
			buttons.Add(button);

			button = new JSONObject();
			button.Add("key", "Clear");
			button.Add("name", ResManager.LoadKDString("清空", "0025534000007706", SubSystemType.BOS));
			button.Add("fontcolor", "#3F3F3F");
			button.Add("backcolor", "#FFFFFF");
			button.Add("type", "click");
			buttons.Add(button);

			json.Add("button", buttons);
			((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("BottomMenuValue", json.ToJSONString());
		}

		/// <summary>
		/// The first refresh after opening consumes IsInitData and resets it to 0. Later refreshes,
		/// such as search or pull to refresh, remap the kept choices onto the new page rows.
		/// </summary>
		public override void OnEntityRefresh(EntityRefreshEventArgs e) {
			string text = Convert.ToString(base.View.OpenParameter.GetCustomParameter("IsInitData"));

			if (text == "1") {
				InitSelectedRow();
				base.View.OpenParameter.SetCustomParameter("IsInitData", 0);
			} else {
				UpdateSelectedRow(-1, isCallBack: false);
			}
		}

		public override void OnEntityPageChange(PageChangeEventArgs e) {
			SetSelectedRowWhenPaging();
		}

		public override void EntityRowClick(EntityRowClickEventArgs e) {
			UpdateSelectedRow(e.Row);
		}

		public override void ListRowDoubleClick(ListRowDoubleClickArgs e) {
			UpdateSelectedRow(e.Row);

			// In single-select mode a double click picks and returns at once. In multi-select mode
			// it only toggles the row, and the choice is returned through navok.
			if (((IListView)base.View).SelectedRowsInfo != null && !_isMultiSelect) {
				FormResult result = new FormResult(((IListView)base.View).SelectedRowsInfo);
				((IDynamicFormView)base.View).ReturnToParentWindow(result);
				((IDynamicFormView)base.View).Close();
			}
		}

		public override void ButtonClick(ButtonClickEventArgs e) {
			if (StringUtils.EqualsIgnoreCase(e.MenuKey, "navok") || StringUtils.EqualsIgnoreCase(e.Key, "navok")) {
				// With tracking on, the accumulated collection is returned. It can include records
				// from other pages, stored with Selected false and RowIndex -1.
				FormResult result = new FormResult(_hasSelected ? _returnCollection : ((IListView)base.View).SelectedRowsInfo);
				((IDynamicFormView)base.View).ReturnToParentWindow(result);
				((IDynamicFormView)base.View).Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "Close")) {
				((IDynamicFormView)base.View).Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "Clear")) {
				// The string "Clear" is returned instead of rows so the parent can tell a clear
				// request apart from a selection.
				FormResult result2 = new FormResult("Clear");
				((IDynamicFormView)base.View).ReturnToParentWindow(result2);
				((IDynamicFormView)base.View).Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "SelectedRows")) {
				OpenSelectedRowsList();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "FRemoveSeletedRow") && !string.IsNullOrWhiteSpace(e.MenuKey)) {
				RemoveRowFromSeletedList(e.MenuKey);
			}
		}

		public override void OnMobilePageActive(MobilePageActiveEventArgs e) {
			// When the "selected rows" sub-list closes, this list reloads the collection from the
			// session, because the sub-list may have removed entries. The sub-list itself skips
			// this.
			if (e.PageActiveMode == MobilePageActiveEventArgs.ActiveMode.Destroyed && !_isSelectedRowList) {
				UpdateSelectedRow(-1, isCallBack: true);
			}
		}

		/// <summary>
		/// Old clients get no flow-row markers, since selection state is not tracked for them.
		/// </summary>
		public override void OnFormatRowConditions(ListFormatConditionArgs args) {
			if (!_hasSelected) {
				List<MobileFormatCondition> list = new List<MobileFormatCondition>();
				list.Add(new MobileFormatCondition {
					Key = "FFlowRowLeft",
					Visible = false
				});
				list.Add(new MobileFormatCondition {
					Key = "FFlowRowRight",
					Visible = false
				});
				args.FormatConditions.AddRange(list);
			}
		}

		private void CheckHasSelected() {
			bool flag = MobileServiceHelper.IsNewClient();
			_hasSelected = flag;
		}

		private void InitControlStatus(bool hasMenus) {
			JSONObject json = new JSONObject();
			CheckHasSelected();

			if (_hasSelected) {
				// Sub-list mode is a read-only view of the choices: no quick filter, no bottom
				// menu, no postback and no pull refresh. The left flow row stays visible so each
				// row shows its remove control. It returns before the navok style is set.
				if (_isSelectedRowList) {
					((IDynamicFormView)base.View).GetControl("FList").SetCustomPropertyValue("isShowQKFilter", false);
					((IDynamicFormView)base.View).GetControl("FList").SetCustomPropertyValue("bottomMenuValue", "");
					JSONObject jSONObject = new JSONObject();
					jSONObject["display"] = "-webkit-box";
					SetCustomPropertyValue("FFlowRowLeft", "styleItems", jSONObject);
					((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("disabledPostBack", true);
					((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("isPullFresh", false);

					return;
				}

				if (hasMenus) {
					AddSelectedBottomMenu();
				}
			}

			if (_isMultiSelect) {
				json["navok"] = "background-color: #4598F0;";
			} else {
				json["navok"] = "display: none;";
			}

			((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("bottomMenuStyle", json);
		}

		/// <summary>
		/// Returns true whenever the field is a lot field, directly or behind a mobile proxy, even
		/// if no value was found. This stops the caller from falling back to Model.GetValue. A
		/// negative rowIndex reads the first entity row, or leaves value untouched when the entity
		/// has no rows.
		/// </summary>
		private bool TryGetLotFieldValue(Field field, int rowIndex, ref object value) {
			LotField lotField = null;
			IDynamicFormView parentFormView = ((IDynamicFormView)base.View).ParentFormView;
			bool result = false;

			if (field is MobileProxyField) {
				lotField = ((MobileProxyField)field).SourceField as LotField;
			} else if (field is LotField) {
				lotField = (LotField)field;
			}

			if (lotField != null) {
				result = true;
				IDynamicFormModel dynamicFormModel = null;
				DynamicObject dynamicObject = null;
				Entity entity = lotField.Entity;
				dynamicFormModel = parentFormView is MobileBillView ? ((MobileBillView)parentFormView).BillModel : parentFormView.Model;

				if (rowIndex < 0) {
					DynamicObjectCollection entityDataObject = dynamicFormModel.GetEntityDataObject(entity);

					if (entityDataObject.Count > 0) {
						dynamicObject = entityDataObject[0];
					}
				} else {
					dynamicObject = dynamicFormModel.GetEntityDataObject(entity, rowIndex);
				}

				if (dynamicObject != null) {
					value = (dynamicObject[lotField.PropertyName] as DynamicObject);
				}
			}

			return result;
		}

		/// <summary>
		/// An explicit comma-separated SelectedRowIds parameter takes precedence. Otherwise the
		/// current value of the parent field named by FieldKey is read, at FieldRow when one is
		/// given. Empty ids are dropped later by InitReturnCollection.
		/// </summary>
		private List<string> GetInitF8Value() {
			List<string> list = new List<string>();
			string text = ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("SelectedRowIds") as string;

			if (text != null) {
				string[] collection = text.Split(',');
				list.AddRange(collection);
			} else {
				string text2 = ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("FieldKey") as string;
				object obj = ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("FieldRow");

				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace((object)text2)) {
					object value = null;
					IDynamicFormView parentFormView = ((IDynamicFormView)base.View).ParentFormView;
					Field field = parentFormView.BusinessInfo.GetField(text2);
					int rowIndex = ObjectUtils.IsNullOrEmptyOrWhiteSpace(obj) ? -1 : Convert.ToInt32(obj);

					if (!TryGetLotFieldValue(field, rowIndex, ref value)) {
						value = ((rowIndex >= 0) ? parentFormView.Model.GetValue(text2, rowIndex) : parentFormView.Model.GetValue(text2));
					}

					if (value != null) {
						// A multi-select field value is a collection whose items hold the
						// referenced record in property index 2. A single-select value is the
						// record itself.
						if (_isMultiSelect) {
							DynamicObjectCollection dynamicObjectCollection = (DynamicObjectCollection)value;

							foreach (DynamicObject item in dynamicObjectCollection) {
								DynamicObject dynamicObject = (DynamicObject)item[2];
								string text3 = Convert.ToString(dynamicObject["id"]);
								list.Add(text3);
							}
						} else {
							DynamicObject dynamicObject = value as DynamicObject;

							if (dynamicObject != null) {
								string text4 = Convert.ToString(dynamicObject["id"]);
								list.Add(text4);
							}
						}
					}
				}
			}

			return list;
		}

		private void InitSelectedRow() {
			if (!_hasSelected) {
				return;
			}

			_returnCollection.Clear();
			_selectRowIndex.Clear();

			if (_isSelectedRowList) {
				// In sub-list mode the rows shown are exactly the chosen ones, already filtered by
				// primary key, so the page row count is the title count.
				SetLayerDialogTitle(((IListView)base.View).CurrentPageRowsInfo.Count);

				return;
			}

			List<string> initF8Value = GetInitF8Value();
			string formId = ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("FormId").ToString();

			// The session entry is written only when there are initial ids. With none, it is left
			// as it was.
			if (initF8Value.Count > 0) {
				string[] array = initF8Value.ToArray();

				foreach (string id in array) {
					InitReturnCollection(id, formId);
				}

				((IDynamicFormView)base.View).Session["SN_SELECTED_COLLECTION"] = _returnCollection;
				SetSelectedRowCountAction();

				if (_returnCollection.Count > 0) {
					SetSelectedRowAction();
				}
			}
		}

		/// <summary>
		/// Ids not found on the current page are still kept, marked Selected false, so
		/// SetSelectedRowWhenPaging can mark them once their page loads.
		/// </summary>
		private void InitReturnCollection(string id, string billFormId) {
			if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(billFormId)) {
				ListSelectedRow listSelectedRow;
				ListSelectedRow listSelectedRow2 = ((IListView)base.View).CurrentPageRowsInfo.FirstOrDefault((ListSelectedRow row) => row.PrimaryKeyValue == id);

				if (listSelectedRow2 == null) {
					listSelectedRow = new ListSelectedRow(id, string.Empty, -1, billFormId) {
						Selected = false
					};
				} else {
					listSelectedRow = listSelectedRow2;
					listSelectedRow.Selected = true;
					_selectRowIndex.Add(listSelectedRow2.RowKey - 1);
				}

				_returnCollection.Add(listSelectedRow);
			}
		}

		private void UpdateSelectedRow(int currRowIndex = -1, bool isCallBack = false) {
			if (!_hasSelected) {
				return;
			}

			if (isCallBack) {
				if (((IDynamicFormView)base.View).Session.ContainsKey("SN_SELECTED_COLLECTION")) {
					_returnCollection = (((IDynamicFormView)base.View).Session["SN_SELECTED_COLLECTION"] as ListSelectedRowCollection);
					_selectRowIndex = _returnCollection.Where((ListSelectedRow r) => r.Selected).Select((ListSelectedRow r) => r.RowKey - 1)
					                                   .ToList();
					SetSelectedRowAction();
					SetSelectedRowCountAction();
				}
			} else {
				// currRowIndex is one-based. Zero or -1 means the page was reloaded rather than a
				// row being clicked.
				if (currRowIndex > 0) {
					ListSelectedRow seletedRow = ((IListView)base.View).CurrentPageRowsInfo[currRowIndex - 1];
					ListSelectedRow listSelectedRow = _returnCollection.FirstOrDefault((ListSelectedRow r) => r.PrimaryKeyValue == seletedRow.PrimaryKeyValue);

					if (listSelectedRow != null) {
						_selectRowIndex.Remove(currRowIndex - 1);
						_returnCollection.Remove(listSelectedRow);
					} else {
						// Single select keeps at most one choice, so any earlier one and its row
						// mark are dropped before the new row is added.
						if (!_isMultiSelect) {
							_returnCollection.Clear();
							_selectRowIndex.Clear();
						}

						// The entry is taken from the view's SelectedRowsInfo, which is expected
						// to already contain the clicked row.
						listSelectedRow = ((IListView)base.View).SelectedRowsInfo.FirstOrDefault((ListSelectedRow r) => r.PrimaryKeyValue == seletedRow.PrimaryKeyValue);

						_returnCollection.Add(listSelectedRow);
						_selectRowIndex.Add(currRowIndex - 1);
					}

					SetSelectedRowCountAction();
				} else {
					// Page rows may now be different rows, so the collection is copied first and
					// then rebuilt by key against the new page. This refreshes Selected flags and
					// positions while keeping the order of the choices.
					string formId = ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("FormId").ToString();
					ListSelectedRowCollection listSelectedRowCollection = new ListSelectedRowCollection();

					foreach (ListSelectedRow item in _returnCollection) {
						listSelectedRowCollection.Add(item);
					}

					_selectRowIndex.Clear();
					_returnCollection.Clear();

					foreach (ListSelectedRow item2 in listSelectedRowCollection) {
						InitReturnCollection(item2.PrimaryKeyValue, formId);
					}

					SetSelectedRowAction();
				}

				((IDynamicFormView)base.View).Session["SN_SELECTED_COLLECTION"] = _returnCollection;
			}
		}

		/// <summary>
		/// Skips keys that have no appearance in the layout, so forms without the flow-row controls
		/// do not fail.
		/// </summary>
		private void SetCustomPropertyValue(string key, string propertyName, object value) {
			if (((IDynamicFormView)base.View).LayoutInfo.GetAppearance(key) != null) {
				((IDynamicFormView)base.View).GetControl(key).SetCustomPropertyValue(propertyName, value);
			}
		}

		private void AddSelectedBottomMenu() {
			if (_hasSelected && _isMultiSelect) {
				JSONArray jSONArray = new JSONArray();
				JSONObject jSONObject = new JSONObject();
				jSONObject = new JSONObject();
				jSONObject.Add("key", "SelectedRows");
				jSONObject.Add("name", string.Format("已选（{0}）", 0));
				jSONObject.Add("fontcolor", "#3F3F3F");
				jSONObject.Add("backcolor", "#FFFFFF");
				jSONObject.Add("type", "click");
				jSONObject.Add("index", 2);
				jSONArray.Add(jSONObject);
				((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("extBottomMenuValue", jSONArray);
			}
		}

		private void SetSelectedRowWhenPaging() {
			if (!_hasSelected) {
				return;
			}

			if (!_isSelectedRowList) {
				// Positions belong to one page, so every entry is matched again against the new page;
				// entries not on it are marked unselected until their page loads.
				_selectRowIndex.Clear();
				foreach (ListSelectedRow item in (IEnumerable<ListSelectedRow>)_returnCollection) {
					ListSelectedRow listSelectedRow = ((IListView)base.View).CurrentPageRowsInfo.FirstOrDefault((ListSelectedRow row) => row.PrimaryKeyValue == item.PrimaryKeyValue);
					item.Selected = listSelectedRow != null;

					if (listSelectedRow != null) {
						_selectRowIndex.Add(listSelectedRow.RowKey - 1);
					}
				}

				SetSelectedRowAction();
			}
		}

		private void SetSelectedRowAction() {
			((IDynamicFormView)base.View).GetControl<MobileListViewControl>("FLIST").SetSelectRows(_selectRowIndex.ToArray());

			// Single select hides both flow-row markers on every row, then shows the right marker
			// only on the chosen row. That control takes a one-based row number, so position 0
			// becomes 1.
			if (!_isMultiSelect) {
				JSONObject jSONObject = new JSONObject();
				jSONObject["display"] = "none";
				SetCustomPropertyValue("FFlowRowRight", "styleItems", jSONObject);
				SetCustomPropertyValue("FFlowRowLeft", "styleItems", jSONObject);

				if (_selectRowIndex.Count > 0) {
					int pageRowIndex = _selectRowIndex[0] + 1;
					JSONObject jSONObject2 = new JSONObject();
					jSONObject2["display"] = "-webkit-box";
					((IDynamicFormView)base.View).GetControl<MobileListViewControl>("FList").SetCustomPropertyValue("FFlowRowRight", "styleItems", jSONObject2, pageRowIndex);
				}
			}
		}

		private void SetSelectedRowCountAction() {
			if (_isMultiSelect) {
				JSONArray jSONArray = new JSONArray();
				JSONObject jSONObject = new JSONObject();
				jSONObject.Put("key", "SelectedRows");
				jSONObject.Put("name", string.Format("已选（{0}）", _returnCollection.Count.ToString()));
				jSONArray.Add(jSONObject);
				((IDynamicFormView)base.View).GetControl("FLIST").SetCustomPropertyValue("buttonMenusProp", jSONArray);
			}
		}

		private void OpenSelectedRowsList() {
			string pkFieldName = ((ListModel)((IListView)base.View).Model).PkFieldName;
			// When nothing is chosen, the IN list holds '-1', which keeps the SQL valid and is
			// meant to match no key. Quotes inside keys are doubled before joining.
			string text = "'-1'";
			MobileListShowParameter mobileListShowParameter = new MobileListShowParameter();
			mobileListShowParameter.FormId = ((IDynamicFormView)base.View).BusinessInfo.GetForm().Id;
			mobileListShowParameter.ParentPageId = ((IDynamicFormView)base.View).PageId;
			mobileListShowParameter.OpenStyle.ShowType = ShowType.AppRightMaxWidthModal;
			mobileListShowParameter.Width = 320;
			mobileListShowParameter.Height = 300;
			mobileListShowParameter.OffsetStyle = "b";
			mobileListShowParameter.CustomParams.Add("noShowGroupLink", "true");
			mobileListShowParameter.CustomParams.Add("isSelectedRowList", "true");
			mobileListShowParameter.CustomParams.Add("FormId", ((DynamicFormOpenParameter)base.View.OpenParameter).GetCustomParameter("FormId").ToString());
			mobileListShowParameter.Caption = ((DynamicFormOpenParameter)base.View.OpenParameter).Caption;
			mobileListShowParameter.ListType = 2;

			if (_returnCollection.Count > 0) {
				text = string.Join("','", _returnCollection.Select((ListSelectedRow r) => (r.PrimaryKeyValue ?? string.Empty).Replace("'", "''")).ToArray());
				text = "'" + text + "'";
			}

			mobileListShowParameter.ListFilterParameter.Filter = string.Format(" {0} in({1}) ", pkFieldName, text);
			((IDynamicFormView)base.View).ShowForm(mobileListShowParameter, delegate(FormResult result) {});
		}

		private void SetLayerDialogTitle(int count) {
			((IDynamicFormView)base.View).AddAction("setLayerDialogTitle", string.Format("已选（{0}）", count.ToString()));
		}

		/// <summary>
		/// The removed row is dropped from the sub-list's selection, from the session collection of
		/// the parent list (which reads it back on close), and from the sub-list's own filter.
		/// </summary>
		private void RemoveRowFromSeletedList(string row) {
			int pageRowIndex = -1;
			// When MenuKey does not parse, TryParse sets pageRowIndex to 0, so the first page row
			// is used.
			int.TryParse(row, out pageRowIndex);

			ListSelectedRowCollection listSelectedRowCollection = new ListSelectedRowCollection();
			ListSelectedRow delRow = ((IListView)base.View).CurrentPageRowsInfo[pageRowIndex];
			listSelectedRowCollection.Add(delRow);

			((IListView)base.View).RemoveSelectRows(listSelectedRowCollection);

			ListSelectedRowCollection obj = ((IDynamicFormView)base.View).ParentFormView.Session["SN_SELECTED_COLLECTION"] as ListSelectedRowCollection;
			ListSelectedRow obj2 = obj.FirstOrDefault((ListSelectedRow r) => r.PrimaryKeyValue == delRow.PrimaryKeyValue);
			obj.Remove(obj2);
			((IDynamicFormView)base.View).ParentFormView.Session["SN_SELECTED_COLLECTION"] = obj;

			// Count is read right after RemoveSelectRows, before any reload.
			int count = ((IListView)base.View).CurrentPageRowsInfo.Count;
			SetLayerDialogTitle(count);

			string pkFieldName = ((ListModel)((IListView)base.View).Model).PkFieldName;
			FilterParameter filterParameter = ((ListOpenParameter)base.View.OpenParameter).FilterParameter;
			string filterString = filterParameter.FilterString;
			// Appended as "and pk<>'key'" so later loads of the sub-list exclude the removed
			// record. Quotes in the key are doubled.
			filterParameter.FilterString = filterString + " and " + pkFieldName + "<>'" + (delRow.PrimaryKeyValue ?? string.Empty).Replace("'", "''") + "' ";

			// When the page is empty, the updated filter is also pushed onto the model so the next
			// load uses it.
			if (count == 0) {
				((IListView)base.View).Model.FilterParameter = ((ListOpenParameter)base.View.OpenParameter).FilterParameter;
			}
		}
	}
}
