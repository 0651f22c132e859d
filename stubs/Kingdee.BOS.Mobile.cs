// Stand-in for the host platform's mobile layer (not the real thing): mobile plug-in bases, views,
// show parameters, controls and their event arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Mobile.PlugIn.Args;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using HostStandIn;

namespace Kingdee.BOS.Mobile
{
    /// <summary>The parameter a mobile form is opened with: the key of the record it shows.</summary>
    public class MobileOpenParameter : DynamicFormShowParameter
    {
        public object PkValue { get => this.PKey; set => this.PKey = value?.ToString(); }
    }

    /// <summary>Shows a mobile form; the host opens it with this parameter, so its PKey arrives as PkValue.</summary>
    public class MobileShowParameter : MobileOpenParameter
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string OffsetStyle { get; set; }
    }

    public class MobileListShowParameter : Kingdee.BOS.Core.List.ListShowParameter
    {
        public bool MultiSelect { get; set; }
    }

    public interface IMobileView : IDynamicFormView
    {
        void ShowWorkflowRouterPath(string procInstId, string title);
        void LocateMobileClient(string type, bool withAddress);
        void CodeScan();
        void ShowSelectPicWindow(string key, string mode);
        void DownLoadFile(string url, string extension);
        void ReLoadReportData(string key);
        void InvokeMobileClientJsMethod(string method, object data);
        void SetActivePageClassName(string className);
        void AddHtmlFragments(string path, string data);
        void PoiSearch(LatLng latLng, string keyword);
        void SetControlCustomProperty(string key, string property, object value);
        void AddCustomStylesheet(string path, string name);
        void GetMobileMessageData(Kingdee.BOS.JSON.JSONArray query);
        void OpenMobileMessagepage();
        void MobilePrint(Kingdee.BOS.Mobile.Printer.Entities.PrintEntity entity);
        Dictionary<string, List<int>> ExpandableListSelectedGroupRows { get; }
        Dictionary<string, List<int>> ExpandableListSelectedChildRows { get; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn
{
    public class MobileBillShowParameter : MobileShowParameter { }

    /// <summary>Base of the mobile form plug-ins.</summary>
    public abstract class AbstractMobilePlugin : AbstractDynamicFormPlugIn
    {
        public new IMobileView View => (IMobileView)base.View;

        public virtual void MetroViewItemClick(MetroViewItemClickEventArgs e) { }
        public virtual void MetroViewItemDelete(MetroViewItemClickEventArgs e) { }
        public virtual void ListEditViewClick(ListEditViewClickEventArgs e) { }
        public virtual void LabelClick(LabelClickEventArgs e) { }
        public virtual void AfterMobileClientLocated(MobileClientLocatedEventArgs e) { }
        public virtual void AfterCodeScan(string e) { }
        public virtual void AfterPoiSearch(Kingdee.BOS.JSON.JSONArray e) { }
        public virtual void AfterGetMessage(Kingdee.BOS.JSON.JSONArray messages) { }
        public virtual void AfterGetDevices(Kingdee.BOS.JSON.JSONArray e) { }
        public virtual void AfterMobileUpload(MobileUploadEventArgs e) { }
        public virtual void MobileDeleteFile(MobileDeleteFileEventArgs e) { }
        public virtual void OnMobilePageActive(MobilePageActiveEventArgs e) { }
        public virtual void CalendarViewButtonClick(CalendarViewClickEventArgs e) { }
        public virtual void CalendarViewCellClick(CalendarViewClickEventArgs e) { }
        public virtual void ChartFieldClick(ChartFieldClickEventArgs e) { }
        public virtual void TabItemSelectedChange(TabItemSelectedChangeEventArgs e) { }
        public virtual void TableFieldRowClick(TableFieldRowClickEventArgs e) { }
        public virtual void BeforeLoadReportData(BeforeLoadReportDataEventArgs e) { }
        public virtual void AfterMobileClientRequest(MobileClientRequestEventArgs e) { }
        public virtual void BeforeFilterGridF7Select(BeforeFilterGridF7SelectEventArgs e) { }
        public virtual void WheelSelectorScrollingFinished(WheelSelectorScrollingFinishedEventArgs e) { }
        public virtual void WheelDateScrollingFinished(WheelDateScrollingFinishedEventArgs e) { }
    }

    /// <summary>A tap on a chart field: Value holds what the client sends (dataIndex, dataName, ...).</summary>
    public class ChartFieldClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public Kingdee.BOS.JSON.JSONObject Value { get; set; }
    }

    public class MobileClientLocatedEventArgs : EventArgs
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Desc { get; set; }
        public string Addr { get; set; }
        public string Address { get; set; }
    }

    public class MetroViewItemClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string ItemId { get; set; }
    }

    public class ListEditViewClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Row { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Base of the mobile bill plug-ins.</summary>
    public abstract class AbstractMobileBillPlugin : AbstractMobilePlugin
    {
        public virtual void LoadData(Kingdee.BOS.Core.Bill.PlugIn.Args.LoadDataEventArgs e) { }

        /// <summary>The host opens a mobile bill plug-in on a mobile bill view.</summary>
        public new Kingdee.BOS.Mobile.Bill.IMobileBillView View => (Kingdee.BOS.Mobile.Bill.IMobileBillView)base.View;

        public virtual void AfterSave(Kingdee.BOS.Core.Bill.PlugIn.Args.AfterSaveEventArgs e) { }
    }
}

namespace Kingdee.BOS.Mobile.Bill
{
    /// <summary>A mobile bill: its bill view and model are its own.</summary>
    public interface IMobileBillView : Kingdee.BOS.Mobile.IMobileView
    {
        Kingdee.BOS.Core.Bill.IBillView BillView { get; }
        IDynamicFormModel BillModel { get; }
    }
}

namespace Kingdee.BOS.Mobile
{
    using Kingdee.BOS.Core.Bill;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.ControlElement;
    using Kingdee.BOS.Mobile.Bill;

    /// <summary>A mobile bill: its bill view and model are its own; the source form is the one its description names as
    /// "source" (its own when none); its style manager shows a field unless the appearance hides it (Visible 0) and lets
    /// it take input unless it is locked.</summary>
    public class MobileBillView : FormView, IMobileBillView, IBillView, IStyleManager
    {
        public IBillView BillView => this;

        public IDynamicFormModel BillModel => this.Model;

        public IStyleManager StyleManager => this;

        public FormMetadata SourceformMetadata
        {
            get
            {
                var source = (string)this.Description?["source"];
                return source == null ? this.Metadata : this.Host.GetMetadata(source);
            }
        }

        public bool GetVisible(Appearance appearance) => !(appearance is FieldAppearance) || ((FieldAppearance)appearance).Visible != 0;

        public bool GetEnabled(Appearance appearance) => !(appearance is FieldAppearance) || ((FieldAppearance)appearance).Locked == 0;
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.Args
{
    public class LabelClickEventArgs : EventArgs
    {
        public string Key { get; set; }
    }

    public class MobilePageActiveEventArgs : EventArgs
    {
        public ActiveMode PageActiveMode { get; set; }

        public enum ActiveMode
        {
            Actived,
            Destroyed,
        }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    public class MobileListViewControl : Control
    {
        private List<int> _selected = new List<int>();

        public void SetSelectRows(int[] rows)
        {
            _selected = rows.ToList();
            this.Write("selectrows", rows);
        }

        public void setFormat(List<Kingdee.BOS.Mobile.Metadata.MobileFormatCondition> conditions) => this.Write("format", conditions);

        public void setSelection(int row) => this.Write("selection", row);

        /// <summary>The selected rows (0-based).</summary>
        public int[] GetSelectedRows() => _selected.ToArray();

        /// <summary>The user's click on a row: a selected row is cleared (a double click keeps it); another is added (multi-select) or replaces the selection.</summary>
        internal void ClickRow(int row, bool multi, bool toggle = true)
        {
            if (_selected.Contains(row)) { if (toggle) _selected.Remove(row); }
            else if (multi) _selected.Add(row);
            else _selected = new List<int> { row };
        }

        internal void ClearSelection() => _selected.Clear();

        public void IsShowCheckBox(bool show) => this.Write("showcheckbox", show);

        /// <summary>A property of a control in one row (1-based).</summary>
        public void SetCustomPropertyValue(string key, string property, object value, int row) => this.Write(key + "." + property + "[" + row + "]", value);
    }

    /// <summary>A calendar: works out the month or week around a day; markers and value go to the client.</summary>
    public class CalendarView : Control
    {
        public void SetStartAndEndOfMonth(CalendarViewClickEventArgs e)
        {
            var day = DateTime.Parse(e.CalendarDate, System.Globalization.CultureInfo.InvariantCulture).Date;
            e.StartDate = day.AddDays(1 - day.Day);
            e.EndDate = e.StartDate.AddMonths(1).AddDays(-1);
        }

        /// <summary>Weeks run from Monday to Sunday.</summary>
        public void SetStartAndEndOfWeek(CalendarViewClickEventArgs e)
        {
            var day = DateTime.Parse(e.CalendarDate, System.Globalization.CultureInfo.InvariantCulture).Date;
            e.StartDate = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            e.EndDate = e.StartDate.AddDays(6);
        }

        public void AddMarkers(List<string> dates) => this.Write("markers", dates);
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class MetroView : Control
    {
        public void SetItems<T>(List<T> items) => this.Write("items", items);
    }

    public class MetroViewItem
    {
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
        public string formid { get; set; }
        public bool issys { get; set; }
    }

    public class ListEditView : Control
    {
        public void SetItems(List<ListEditViewItem> items) => this.Write("items", items);
    }

    public class ListEditViewItem
    {
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
        public string isadd { get; set; }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    public abstract class AbstractListPlugIn : AbstractDynamicFormPlugIn
    {
        public Kingdee.BOS.Core.List.IListView ListView => this.View as Kingdee.BOS.Core.List.IListView;

        public virtual void OnFormatRowConditions(Kingdee.BOS.Core.List.PlugIn.Args.ListFormatConditionArgs args) { }

        public virtual void ListRowDoubleClick(Kingdee.BOS.Core.List.PlugIn.Args.ListRowDoubleClickArgs e) { }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    public class ListFormatConditionArgs : EventArgs
    {
        public DynamicObjectDataRow DataRow { get; set; }
        public List<Kingdee.BOS.Core.Metadata.FormatCondition> FormatConditions { get; private set; } = new List<Kingdee.BOS.Core.Metadata.FormatCondition>();
    }

    /// <summary>A list row holding a data object.</summary>
    public class DynamicObjectDataRow
    {
        public DynamicObjectDataRow(Kingdee.BOS.Orm.DataEntity.DynamicObject obj) { this.DynamicObject = obj; }

        public Kingdee.BOS.Orm.DataEntity.DynamicObject DynamicObject { get; private set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata
{
    /// <summary>A property of a control in one list row (1-based).</summary>
    public class MobileFormatCondition : Kingdee.BOS.Core.Metadata.FormatCondition
    {
        public string Key { get; set; }
        public int Row { get; set; }
        public bool Visible { get; set; } = true;
        public string ImageKey { get; set; }
        public string ForeColor { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Value { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BackColor { get; set; }
        /// <summary>In an expandable list: "place in its group, group" (place 0: the group row).</summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ExpandableListViewIndex { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.EnitiyElement
{
    /// <summary>The layout of a mobile entry that shows an entry of the bill (its source).</summary>
    public class MobileProxyEntryEntityAppearance : Kingdee.BOS.Core.Metadata.EntityElement.EntityAppearance
    {
        public Kingdee.BOS.Core.Metadata.EntityElement.EntityAppearance SourceEntryEntityAppearance { get; set; }
        /// <summary>The layout of its proxy fields.</summary>
        public Kingdee.BOS.Core.Metadata.LayoutInfo Layoutinfo { get; set; } = new Kingdee.BOS.Core.Metadata.LayoutInfo();
    }

    /// <summary>A mobile entry that shows the rows of a bill's entry (SourceEntityKey) through proxy fields.</summary>
    public class MobileProxyEntryEntity : Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity
    {
        public string SourceEntityKey { get; set; }
        public Kingdee.BOS.Core.Metadata.EntityElement.Entity SourceEntryEntity { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.FieldElement
{
    public class MobileProxyField : Kingdee.BOS.Core.Metadata.FieldElement.ProxyField { }

    public class MobileProxyFieldAppearance : Kingdee.BOS.Core.Metadata.ControlElement.FieldAppearance
    {
        public Kingdee.BOS.Core.Metadata.ControlElement.FieldAppearance SourceFieldAppearance { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity
{
    public class LatLng
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    public class MarkerOptions
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string title { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    /// <summary>The map control: what the code draws on it goes into the log, for the client to show.</summary>
    public class MobileMap : Control
    {
        public void MoveCamera(LatLng latLng) => this.Write("movecamera", latLng);

        public void AddPolyline(MarkerOptions[] markers) => this.Write("polyline", markers);
    }
}

namespace Kingdee.BOS.Mobile.Business
{
    /// <summary>A sign-in: where and when the user was.</summary>
    public class SignInInfo
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
        public long UserId { get; set; }
        public DateTime SignInTime { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.Args
{
    /// <summary>The wheel stopped on an item (its index from 0).</summary>
    public class WheelSelectorScrollingFinishedEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int CurrentItem { get; set; }
    }

    public class WheelDateScrollingFinishedEventArgs : EventArgs
    {
        public string Key { get; set; }
        public DateTime CurrentDate { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    /// <summary>A scrolling selector: its items, label and current item go to the client.</summary>
    public class WheelSelector : Control
    {
        public void SetVisibleItems(int count) => this.Write("visibleitems", count);

        public void SetItemsValue(string[] items) => this.Write("items", items);

        public void SetItemsMinAndMaxValue(int min, int max) => this.Write("range", new[] { min, max });

        public void SetCurrentItem(int index) => this.Write("currentitem", index);

        public void SetLable(string label) => this.Write("label", label);
    }

    public class WheelDate : Control
    {
        public void SetStartYear(int year) => this.Write("startyear", year);

        public void SetEndYear(int year) => this.Write("endyear", year);
    }

    /// <summary>A list of group rows with their child rows; its data and formats go to the client.</summary>
    public class MobileExpandableListView : Control
    {
        public void SetValue(Kingdee.BOS.Core.Metadata.ExpandableListViewData data) => this.Write("value", data.Groups);

        public void setFormat(List<Kingdee.BOS.Mobile.Metadata.MobileFormatCondition> conditions) => this.Write("format", conditions);
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>The data of an expandable list: group rows (parent -1) and child rows of a group, each by its own number.</summary>
    public class ExpandableListViewData
    {
        private readonly Dictionary<int, Kingdee.BOS.Orm.DataEntity.DynamicObject> _groups = new Dictionary<int, Kingdee.BOS.Orm.DataEntity.DynamicObject>();
        private readonly Dictionary<int, Kingdee.BOS.Orm.DataEntity.DynamicObject> _children = new Dictionary<int, Kingdee.BOS.Orm.DataEntity.DynamicObject>();

        /// <summary>The group rows in order, each with its child rows under "Children".</summary>
        public List<Kingdee.BOS.Orm.DataEntity.DynamicObject> Groups { get; } = new List<Kingdee.BOS.Orm.DataEntity.DynamicObject>();

        public void CreateNewExpandableListItem(int index, int parentIndex)
        {
            var item = new Kingdee.BOS.Orm.DataEntity.DynamicObject();
            if (parentIndex < 0)
            {
                item["Children"] = new List<Kingdee.BOS.Orm.DataEntity.DynamicObject>();
                _groups[index] = item;
                this.Groups.Add(item);
            }
            else
            {
                _children[index] = item;
                ((List<Kingdee.BOS.Orm.DataEntity.DynamicObject>)_groups[parentIndex]["Children"]).Add(item);
            }
        }

        public void SetValue(string key, object value, int index, int parentIndex) => (parentIndex < 0 ? _groups : _children)[index][key] = value;
    }
}
