/*
 * A mobile list plugin that works as a lookup picker. It opens on a field of a parent form,
 * preselects the records that field already holds, lets the user toggle rows and returns the
 * chosen rows to the parent. The selection is kept in two parallel pieces: `_returnCollection`
 * holds the rows to return, and `_selectRowIndex` holds their zero-based positions on the current
 * page. Both are stored in the view Session under SN_SELECTED_COLLECTION, so the same form, opened
 * with isSelectedRowList, can list and remove selected rows through its ParentFormView.Session.
 * PreOpenForm reads the mode flags, AfterBindData sets `_hasSelected` and builds the menus, and
 * the first OnEntityRefresh seeds the selection. Later refreshes, page changes, row clicks and
 * page activation keep both pieces matched to the loaded page.
 */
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
	public class F8BaseList : AbstractMobileListPlugin {
		/// <summary>
		/// Rows handed back on navok when `_hasSelected` is on; ids that are not on the loaded page
		/// are held as placeholder rows with row key -1 and Selected false.
		/// </summary>
		private ListSelectedRowCollection _returnCollection = new ListSelectedRowCollection();

		/// <summary>
		/// Zero-based positions (RowKey - 1) on the current page only, fed to SetSelectRows;
		/// rebuilt whenever the page or the collection is reloaded.
		/// </summary>
		private List<int> _selectRowIndex = new List<int>();

		/// <summary>
		/// Key under which the picker and its selected-row list share one collection; the list
		/// reads it from ParentFormView.Session.
		/// </summary>
		private const string SN_SELECTED_COLLECTION = "SN_SELECTED_COLLECTION";

		private const string BT_CLEAR = "Clear";

		private const string BT_CLOSE = "Close";

		private const string BT_SELECTED_ROWS = "SelectedRows";

		private const string LAB_SELECTED_COUNT = "已选（{0}）";

		/// <summary>
		/// Taken from the IsMultiSelect custom parameter; decides whether a click adds to or
		/// replaces the selection, and whether navok and the count menu appear.
		/// </summary>
		private bool _isMultiSelect;

		/// <summary>
		/// True in the view opened by OpenSelectedRowsList, which shows only the selected rows and
		/// offers per-row removal.
		/// </summary>
		private bool _isSelectedRowList;

		/// <summary>
		/// Set from MobileServiceHelper.IsNewClient in InitControlStatus; when false, the
		/// selection-tracking methods return at once and navok returns the view's own
		/// SelectedRowsInfo.
		/// </summary>
		private bool _hasSelected;

		public override void ListInitialize(ListInitializeEventArgs e) {
			// ParentFormId is copied onto the list model before base.ListInitialize runs.
			if (base.View.OpenParameter.GetCustomParameter("ParentFormId") != null) {
				((ListModel)ListModel).ParentFormId = base.View.OpenParameter.GetCustomParameter("ParentFormId").ToString();
			}

			base.ListInitialize(e);
		}

		public override void PrepareFilterParameter(FilterArgs e) {
			// Each filter is added only when the source bill has the field, so a form without that
			// column is not filtered on it.
			if (base.View.OpenParameter.IsShowApproved && base.View.SrcBillBusinessInfo.GetField("FDocumentStatus") != null) {
				e.AppendQueryFilter("FDocumentStatus = 'C'");
			}

			if (base.View.OpenParameter.IsShowUsed && base.View.SrcBillBusinessInfo.GetField("FFORBIDSTATUS") != null) {
				e.AppendQueryFilter("FFORBIDSTATUS='A'");
			}
		}

		public override void PreOpenForm(PreOpenFormEventArgs e) {
			// IsInitData is set on the new open parameter and on any existing view with that page
			// id, so the next OnEntityRefresh takes the initial-selection branch exactly once.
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

		public override void AfterBindData(EventArgs e) {
			List<BaseTabMenu> tabMenuValue = ((MobileListViewAppearance)base.View.GetControl("FList").ControlAppearance).TabMenuValue;
			// When the list has tab menus, only InitControlStatus runs and the custom bottom menu
			// below is not written.
			bool hasMenus = tabMenuValue != null && tabMenuValue.Count > 0;
			InitControlStatus(hasMenus);

			if (hasMenus) {
				return;
			}

			JSONObject json = new JSONObject();
			JSONArray buttons = new JSONArray();
			JSONObject button = new JSONObject();

			// Buttons are built in this order: navok, an optional SelectedRows whose count starts
			// at 0 and is later updated by SetSelectedRowCountAction, then Close and Clear. Their
			// keys are the ones ButtonClick tests.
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
			base.View.GetControl("FLIST").SetCustomPropertyValue("BottomMenuValue", json.ToJSONString());
		}

		public override void OnEntityRefresh(EntityRefreshEventArgs e) {
			string isInitData = Convert.ToString(base.View.OpenParameter.GetCustomParameter("IsInitData"));

			// Resetting IsInitData to 0 makes later refreshes take the rebuild path of
			// UpdateSelectedRow, which matches kept ids against the reloaded page.
			if (isInitData == "1") {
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
			// UpdateSelectedRow treats this row number as one-based and ignores zero or negative
			// values for toggling.
			UpdateSelectedRow(e.Row);
		}

		public override void ListRowDoubleClick(ListRowDoubleClickArgs e) {
			UpdateSelectedRow(e.Row);

			// Single select returns on a double click at once; multi select waits for navok.
			if (base.View.SelectedRowsInfo != null && !_isMultiSelect) {
				FormResult result = new FormResult(base.View.SelectedRowsInfo);
				base.View.ReturnToParentWindow(result);
				base.View.Close();
			}
		}

		public override void ButtonClick(ButtonClickEventArgs e) {
			if (StringUtils.EqualsIgnoreCase(e.MenuKey, "navok") || StringUtils.EqualsIgnoreCase(e.Key, "navok")) {
				// With tracking on, the return includes rows from other pages as placeholders;
				// without it, only the view's current SelectedRowsInfo is returned.
				FormResult result = new FormResult(_hasSelected ? _returnCollection : base.View.SelectedRowsInfo);
				base.View.ReturnToParentWindow(result);
				base.View.Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "Close")) {
				base.View.Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "Clear")) {
				// The parent receives a result whose value is the string "Clear" instead of a row
				// collection.
				FormResult result = new FormResult("Clear");
				base.View.ReturnToParentWindow(result);
				base.View.Close();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "SelectedRows")) {
				OpenSelectedRowsList();
			} else if (StringUtils.EqualsIgnoreCase(e.Key, "FRemoveSeletedRow") && !string.IsNullOrWhiteSpace(e.MenuKey)) {
				RemoveRowFromSeletedList(e.MenuKey);
			}
		}

		public override void OnMobilePageActive(MobilePageActiveEventArgs e) {
			// On the Destroyed mode, the picker (not the selected-row list) reloads its selection
			// from Session, where RemoveRowFromSeletedList writes its removals.
			if (e.PageActiveMode == MobilePageActiveEventArgs.ActiveMode.Destroyed && !_isSelectedRowList) {
				UpdateSelectedRow(-1, isCallBack: true);
			}
		}

		public override void OnFormatRowConditions(ListFormatConditionArgs args) {
			// Without tracking, the left and right flow-row markers are hidden on every row.
			if (!_hasSelected) {
				List<MobileFormatCondition> conditions = new List<MobileFormatCondition>();
				conditions.Add(new MobileFormatCondition {
					Key = "FFlowRowLeft",
					Visible = false
				});
				conditions.Add(new MobileFormatCondition {
					Key = "FFlowRowRight",
					Visible = false
				});
				args.FormatConditions.AddRange(conditions);
			}
		}

		private void CheckHasSelected() {
			_hasSelected = MobileServiceHelper.IsNewClient();
		}

		private void InitControlStatus(bool hasMenus) {
			JSONObject json = new JSONObject();
			CheckHasSelected();

			if (_hasSelected) {
				// Selected-row list mode turns off the quick filter, bottom menu, postback and
				// pull refresh, and shows the left marker; it returns before the navok styling.
				if (_isSelectedRowList) {
					base.View.GetControl("FList").SetCustomPropertyValue("isShowQKFilter", false);
					base.View.GetControl("FList").SetCustomPropertyValue("bottomMenuValue", "");
					JSONObject showStyle = new JSONObject();
					showStyle["display"] = "-webkit-box";
					SetCustomPropertyValue("FFlowRowLeft", "styleItems", showStyle);
					base.View.GetControl("FLIST").SetCustomPropertyValue("disabledPostBack", true);
					base.View.GetControl("FLIST").SetCustomPropertyValue("isPullFresh", false);

					return;
				}

				// With tab menus, the count button is added as an extra bottom menu at index 2;
				// without them, AfterBindData puts it in its own menu.
				if (hasMenus) {
					AddSelectedBottomMenu();
				}
			}

			// navok is coloured in multi select and hidden in single select.
			if (_isMultiSelect) {
				json["navok"] = "background-color: #4598F0;";
			} else {
				json["navok"] = "display: none;";
			}

			base.View.GetControl("FLIST").SetCustomPropertyValue("bottomMenuStyle", json);
		}

		/// <summary>
		/// Returns true whenever the field is a LotField or a proxy of one, even if no entity row
		/// is found; value then keeps what was passed in. A negative rowIndex reads the first
		/// entity row. A parent MobileBillView is read through BillModel instead of Model. A null
		/// field yields false.
		/// </summary>
		private bool TryGetLotFieldValue(Field field, int rowIndex, ref object value) {
			LotField lotField = null;
			IDynamicFormView parentFormView = base.View.ParentFormView;
			bool result = false;

			if (field is MobileProxyField) {
				lotField = ((MobileProxyField)field).SourceField as LotField;
			} else if (field is LotField) {
				lotField = (LotField)field;
			}

			if (lotField != null) {
				result = true;
				DynamicObject entityRow = null;
				Entity entity = lotField.Entity;
				IDynamicFormModel parentModel = parentFormView is MobileBillView ? ((MobileBillView)parentFormView).BillModel : parentFormView.Model;

				if (rowIndex < 0) {
					DynamicObjectCollection entityDataObject = parentModel.GetEntityDataObject(entity);

					if (entityDataObject.Count > 0) {
						entityRow = entityDataObject[0];
					}
				} else {
					entityRow = parentModel.GetEntityDataObject(entity, rowIndex);
				}

				if (entityRow != null) {
					// The value is set to null when the property is not a DynamicObject.
					value = entityRow[lotField.PropertyName] as DynamicObject;
				}
			}

			return result;
		}

		/// <summary>
		/// Ids come from the comma list SelectedRowIds when it is given; otherwise they come from
		/// the parent field FieldKey at FieldRow, with -1 when FieldRow is empty. For example,
		/// "1001,,1002" gives three entries, and the empty one is later skipped by
		/// InitReturnCollection.
		/// </summary>
		private List<string> GetInitF8Value() {
			List<string> ids = new List<string>();
			string selectedRowIds = base.View.OpenParameter.GetCustomParameter("SelectedRowIds") as string;

			if (selectedRowIds != null) {
				ids.AddRange(selectedRowIds.Split(','));
			} else {
				string fieldKey = base.View.OpenParameter.GetCustomParameter("FieldKey") as string;
				object fieldRow = base.View.OpenParameter.GetCustomParameter("FieldRow");

				if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldKey)) {
					object value = null;
					IDynamicFormView parentFormView = base.View.ParentFormView;
					Field field = parentFormView.BusinessInfo.GetField(fieldKey);
					int rowIndex = ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldRow) ? -1 : Convert.ToInt32(fieldRow);

					if (!TryGetLotFieldValue(field, rowIndex, ref value)) {
						value = ((rowIndex >= 0) ? parentFormView.Model.GetValue(fieldKey, rowIndex) : parentFormView.Model.GetValue(fieldKey));
					}

					if (value != null) {
						if (_isMultiSelect) {
							// A multi-select field value is a collection whose items hold the
							// referenced record at index 2; each record's "id" is collected.
							foreach (DynamicObject item in (DynamicObjectCollection)value) {
								DynamicObject record = (DynamicObject)item[2];
								ids.Add(Convert.ToString(record["id"]));
							}
						} else {
							DynamicObject record = value as DynamicObject;

							if (record != null) {
								ids.Add(Convert.ToString(record["id"]));
							}
						}
					}
				}
			}

			return ids;
		}

		private void InitSelectedRow() {
			if (!_hasSelected) {
				return;
			}

			_returnCollection.Clear();
			_selectRowIndex.Clear();

			// The selected-row list only shows the count of its loaded rows in the dialog title,
			// and its collection stays empty.
			if (_isSelectedRowList) {
				SetLayerDialogTitle(base.View.CurrentPageRowsInfo.Count);

				return;
			}

			List<string> initF8Value = GetInitF8Value();
			// The FormId custom parameter must be present, since ToString is called on it
			// directly.
			string formId = base.View.OpenParameter.GetCustomParameter("FormId").ToString();

			if (initF8Value.Count > 0) {
				foreach (string id in initF8Value) {
					InitReturnCollection(id, formId);
				}

				// The collection is stored in Session even when none of the ids are on the loaded
				// page.
				base.View.Session["SN_SELECTED_COLLECTION"] = _returnCollection;
				SetSelectedRowCountAction();

				if (_returnCollection.Count > 0) {
					SetSelectedRowAction();
				}
			}
		}

		/// <summary>
		/// An id found on the current page reuses that page row, marks it selected and records its
		/// position. Any other id becomes a placeholder with an empty entry id and row key -1.
		/// Blank ids or form ids add nothing, and a duplicate id adds a second entry.
		/// </summary>
		private void InitReturnCollection(string id, string billFormId) {
			if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(billFormId)) {
				ListSelectedRow selectedRow;
				ListSelectedRow pageRow = base.View.CurrentPageRowsInfo.FirstOrDefault((ListSelectedRow row) => row.PrimaryKeyValue == id);

				if (pageRow == null) {
					selectedRow = new ListSelectedRow(id, string.Empty, -1, billFormId) {
						Selected = false
					};
				} else {
					selectedRow = pageRow;
					selectedRow.Selected = true;
					_selectRowIndex.Add(pageRow.RowKey - 1);
				}

				_returnCollection.Add(selectedRow);
			}
		}

		private void UpdateSelectedRow(int currRowIndex = -1, bool isCallBack = false) {
			if (!_hasSelected) {
				return;
			}

			if (isCallBack) {
				// The callback path replaces the collection with the Session one and derives
				// positions from its Selected rows. Nothing happens when the key is absent.
				if (base.View.Session.ContainsKey("SN_SELECTED_COLLECTION")) {
					_returnCollection = (base.View.Session["SN_SELECTED_COLLECTION"] as ListSelectedRowCollection);
					_selectRowIndex = _returnCollection.Where((ListSelectedRow r) => r.Selected).Select((ListSelectedRow r) => r.RowKey - 1)
					                                   .ToList();
					SetSelectedRowAction();
					SetSelectedRowCountAction();
				}
			} else {
				// Toggle example: clicking row 3 reads page row index 2. If its key is already in
				// the collection, the entry and position 2 are removed; otherwise they are added.
				if (currRowIndex > 0) {
					ListSelectedRow seletedRow = base.View.CurrentPageRowsInfo[currRowIndex - 1];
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

						// The added entry is taken from the view's SelectedRowsInfo by primary
						// key, not from the page row.
						listSelectedRow = base.View.SelectedRowsInfo.FirstOrDefault((ListSelectedRow r) => r.PrimaryKeyValue == seletedRow.PrimaryKeyValue);

						_returnCollection.Add(listSelectedRow);
						_selectRowIndex.Add(currRowIndex - 1);
					}

					SetSelectedRowCountAction();
				} else {
					// Rebuild path: the rows are copied first because the collection is cleared,
					// then each kept id is matched again against the current page. Order is kept,
					// and ids not on the page stay as placeholders.
					string formId = base.View.OpenParameter.GetCustomParameter("FormId").ToString();
					ListSelectedRowCollection keptRows = new ListSelectedRowCollection();

					foreach (ListSelectedRow item in _returnCollection) {
						keptRows.Add(item);
					}

					_selectRowIndex.Clear();
					_returnCollection.Clear();

					foreach (ListSelectedRow keptRow in keptRows) {
						InitReturnCollection(keptRow.PrimaryKeyValue, formId);
					}

					SetSelectedRowAction();
				}

				// Session is written after both the toggle and rebuild paths, so the selected-row
				// list sees the latest collection.
				base.View.Session["SN_SELECTED_COLLECTION"] = _returnCollection;
			}
		}

		private void SetCustomPropertyValue(string key, string propertyName, object value) {
			// The property is set only when the layout has an appearance with that key, so forms
			// lacking the flow-row markers are skipped.
			if (base.View.LayoutInfo.GetAppearance(key) != null) {
				base.View.GetControl(key).SetCustomPropertyValue(propertyName, value);
			}
		}

		private void AddSelectedBottomMenu() {
			if (_hasSelected && _isMultiSelect) {
				JSONArray menus = new JSONArray();
				JSONObject menu = new JSONObject();
				menu.Add("key", "SelectedRows");
				menu.Add("name", string.Format("已选（{0}）", 0));
				menu.Add("fontcolor", "#3F3F3F");
				menu.Add("backcolor", "#FFFFFF");
				menu.Add("type", "click");
				menu.Add("index", 2);
				menus.Add(menu);
				base.View.GetControl("FLIST").SetCustomPropertyValue("extBottomMenuValue", menus);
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
					// Each entry's Selected flag tracks whether it is on the loaded page, which
					// the callback path relies on to rebuild positions.
					ListSelectedRow pageRow = base.View.CurrentPageRowsInfo.FirstOrDefault((ListSelectedRow row) => row.PrimaryKeyValue == item.PrimaryKeyValue);
					item.Selected = pageRow != null;

					if (pageRow != null) {
						_selectRowIndex.Add(pageRow.RowKey - 1);
					}
				}

				SetSelectedRowAction();
			}
		}

		private void SetSelectedRowAction() {
			// In single select, both markers are first hidden on all rows, then the right marker
			// is shown only on the chosen row. For example, position 4 becomes page row 5.
			base.View.GetControl<MobileListViewControl>("FLIST").SetSelectRows(_selectRowIndex.ToArray());

			if (!_isMultiSelect) {
				JSONObject hideStyle = new JSONObject();
				hideStyle["display"] = "none";
				SetCustomPropertyValue("FFlowRowRight", "styleItems", hideStyle);
				SetCustomPropertyValue("FFlowRowLeft", "styleItems", hideStyle);

				if (_selectRowIndex.Count > 0) {
					int pageRowIndex = _selectRowIndex[0] + 1;
					JSONObject showStyle = new JSONObject();
					showStyle["display"] = "-webkit-box";
					base.View.GetControl<MobileListViewControl>("FList").SetCustomPropertyValue("FFlowRowRight", "styleItems", showStyle, pageRowIndex);
				}
			}
		}

		private void SetSelectedRowCountAction() {
			if (_isMultiSelect) {
				JSONArray menus = new JSONArray();
				JSONObject menu = new JSONObject();
				menu.Put("key", "SelectedRows");
				// The count includes placeholder rows from other pages.
				menu.Put("name", string.Format("已选（{0}）", _returnCollection.Count.ToString()));
				menus.Add(menu);
				base.View.GetControl("FLIST").SetCustomPropertyValue("buttonMenusProp", menus);
			}
		}

		private void OpenSelectedRowsList() {
			string pkFieldName = ((ListModel)base.View.Model).PkFieldName;
			// '-1' keeps the in() clause well-formed when nothing is selected.
			string pkValues = "'-1'";
			MobileListShowParameter mobileListShowParameter = new MobileListShowParameter();
			mobileListShowParameter.FormId = base.View.BusinessInfo.GetForm().Id;
			mobileListShowParameter.ParentPageId = base.View.PageId;
			mobileListShowParameter.OpenStyle.ShowType = ShowType.AppRightMaxWidthModal;
			mobileListShowParameter.Width = 320;
			mobileListShowParameter.Height = 300;
			mobileListShowParameter.OffsetStyle = "b";
			mobileListShowParameter.CustomParams.Add("noShowGroupLink", "true");
			mobileListShowParameter.CustomParams.Add("isSelectedRowList", "true");
			mobileListShowParameter.CustomParams.Add("FormId", base.View.OpenParameter.GetCustomParameter("FormId").ToString());
			mobileListShowParameter.Caption = base.View.OpenParameter.Caption;
			mobileListShowParameter.ListType = 2;

			if (_returnCollection.Count > 0) {
				// Each key has its quotes doubled and is wrapped in quotes; keys 10 and O'Neil
				// give '10','O''Neil'.
				pkValues = string.Join("','", _returnCollection.Select((ListSelectedRow r) => (r.PrimaryKeyValue ?? string.Empty).Replace("'", "''")).ToArray());
				pkValues = "'" + pkValues + "'";
			}

			mobileListShowParameter.ListFilterParameter.Filter = string.Format(" {0} in({1}) ", pkFieldName, pkValues);
			// The callback is empty; removals come back through Session and OnMobilePageActive.
			base.View.ShowForm(mobileListShowParameter, delegate(FormResult result) {});
		}

		private void SetLayerDialogTitle(int count) {
			base.View.AddAction("setLayerDialogTitle", string.Format("已选（{0}）", count.ToString()));
		}

		private void RemoveRowFromSeletedList(string row) {
			int pageRowIndex = -1;
			// MenuKey is a zero-based index into the loaded rows; when it does not parse, TryParse
			// leaves 0, so the first row is used.
			int.TryParse(row, out pageRowIndex);

			ListSelectedRowCollection delRows = new ListSelectedRowCollection();
			ListSelectedRow delRow = base.View.CurrentPageRowsInfo[pageRowIndex];
			delRows.Add(delRow);

			base.View.RemoveSelectRows(delRows);

			// The removal is applied to the picker's shared collection, matched by primary key.
			ListSelectedRowCollection parentSelection = base.View.ParentFormView.Session["SN_SELECTED_COLLECTION"] as ListSelectedRowCollection;
			ListSelectedRow parentRow = parentSelection.FirstOrDefault((ListSelectedRow r) => r.PrimaryKeyValue == delRow.PrimaryKeyValue);
			parentSelection.Remove(parentRow);
			base.View.ParentFormView.Session["SN_SELECTED_COLLECTION"] = parentSelection;

			int count = base.View.CurrentPageRowsInfo.Count;
			SetLayerDialogTitle(count);

			string pkFieldName = ((ListModel)base.View.Model).PkFieldName;
			FilterParameter filterParameter = base.View.OpenParameter.FilterParameter;
			string filterString = filterParameter.FilterString;
			// The removed key is excluded by appending a not-equal test to the open filter. For
			// example, key 7 adds " and <pk><>'7' ", with quotes in the key doubled.
			filterParameter.FilterString = filterString + " and " + pkFieldName + "<>'" + (delRow.PrimaryKeyValue ?? string.Empty).Replace("'", "''") + "' ";

			// Only when no rows remain is the model's filter parameter replaced by the open
			// parameter's filter.
			if (count == 0) {
				base.View.Model.FilterParameter = base.View.OpenParameter.FilterParameter;
			}
		}
	}
}
