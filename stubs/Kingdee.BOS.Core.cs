// Stand-in for the host platform's form core (not the real thing): views, models, plug-in bases,
// event arguments, show parameters and controls.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;

namespace Kingdee.BOS.Core
{
    public static class FormConst
    {
        /// <summary>The property of a base data record that holds its master id.</summary>
        public const string MASTER_ID = "MasterId";

        /// <summary>The custom parameter that hands a pop-up its parent's plug-ins.</summary>
        public const string PlugIns = "PlugIns";
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDynamicFormView
    {
        Context Context { get; }
        IDynamicFormModel Model { get; }
        string PageId { get; }
        IDynamicFormView ParentFormView { get; }
        FormShowParameter OpenParameter { get; }
        BusinessInfo BusinessInfo { get; }
        LayoutInfo LayoutInfo { get; }
        T GetControl<T>(string key) where T : Control, new();
        Control GetControl(string key);
        void ShowForm(FormShowParameter parameter);
        void ShowForm(FormShowParameter parameter, Action<FormResult> callback);
        void ReturnToParentWindow(FormResult result);
        void Close();
        void Refresh();
        void UpdateView();
        void UpdateView(string key);
        void UpdateView(string key, int row);
        void ShowMessage(string message);
        void ShowErrMessage(string message);
        void ShowWarnningMessage(string message);
        void AddAction(string action, object value);
        BusinessInfo BillBusinessInfo { get; }
        void ShowMessage(string message, MessageBoxType type);
        void ShowMessage(string message, MessageBoxOptions options, Action<MessageBoxResult> callback, string title = "", MessageBoxType type = MessageBoxType.Notice);
        void ShowErrMessage(string message, string title, MessageBoxType type = MessageBoxType.Notice);
        Dictionary<string, object> Session { get; }
        IEntryState GetEntryState(string entityKey);
        void SendDynamicFormAction(IDynamicFormView view);
        void SetFormTitle(string title);
        void RemovePlugIn(AbstractDynamicFormPlugIn plugIn);
        void ReturnToParentWindow(object returnData);
        void UpdateValue(string key, int row, object value);
        void SetItemValueByID(string key, object id, int row);
        void SetItemValueByNumber(string key, string number, int row);
        IDynamicFormView GetView(string pageId);
        void SendAynDynamicFormAction(IDynamicFormView view);
        Control GetMainBarItem(string key);
        Control GetBarItem(string controlKey, string key);
    }

    public interface IDynamicFormModel
    {
        DynamicObject DataObject { get; set; }
        BusinessInfo BusinessInfo { get; }
        object GetValue(string key);
        object GetValue(string key, int row);
        object GetValue(Field field);
        void SetValue(string key, object value);
        void SetValue(string key, object value, int row);
        void SetItemValueByID(string key, object id, int row = -1);
        int GetEntryRowCount(string entityKey);
        void CreateNewEntryRow(string entityKey);
        void InsertEntryRow(string entityKey, int row);
        IOperationResult Save(Kingdee.BOS.Orm.OperateOption option = null);
        void BeginIniti();
        void EndIniti();
        object GetPKValue();
        object GetEntryPKValue(string entityKey, int row);
        DynamicObject GetEntityDataObject(Entity entity, int row);
        List<Kingdee.BOS.Core.Permission.PermissionAuthResult> FuncPermissionAuth(string[] pkIds, string permissionItemId);
        void BatchCreateNewEntryRow(string entityKey, int count);
        void DeleteEntryData(string entityKey);
        bool DataChanged { get; set; }
        object GetValue(Field field, int row);
        void CreateNewEntryRow(Entity entity, int row);
        bool IsFlexField(string key);
        void DeleteEntryRow(string entityKey, int row);
        DynamicObjectCollection GetEntityDataObject(Entity entity);
        void SetItemValueByNumber(string key, string number, int row);
        int GetEntryCurrentRowIndex(string entityKey);
        List<Kingdee.BOS.Core.Permission.UserType> UserTypes { get; }
        BusinessInfo BillBusinessInfo { get; }
    }

    public class FormShowParameter
    {
        public string FormId { get; set; }
        public string PageId { get; set; }
        public string ParentPageId { get; set; }
        public bool SyncCallBackAction { get; set; } = true;
        public Dictionary<string, object> CustomParams { get; private set; } = new Dictionary<string, object>();
        public Dictionary<string, object> CustomComplexParams { get; private set; } = new Dictionary<string, object>();
        public OperationStatus Status { get; set; }
        public OpenStyle OpenStyle { get; private set; } = new OpenStyle();
        public string Caption { get; set; }
        public FormMetadata FormMetaData { get; set; }

        public object GetCustomParameter(string key)
        {
            object v;
            return this.CustomParams.TryGetValue(key, out v) || this.CustomComplexParams.TryGetValue(key, out v) ? v : null;
        }

        /// <summary>The custom parameters, the complex ones included.</summary>
        public Dictionary<string, object> GetCustomParameters()
        {
            var all = new Dictionary<string, object>(this.CustomComplexParams);
            foreach (var p in this.CustomParams) all[p.Key] = p.Value;
            return all;
        }

        public string PKey { get; set; }

        public void SetCustomParameter(string key, object value) => this.CustomParams[key] = value;

        public int Width { get; set; }
        public int Height { get; set; }
        public string OffsetStyle { get; set; }
    }

    /// <summary>The form opened by the host: its show parameter as the view holds it.</summary>
    public class DynamicFormOpenParameter : FormShowParameter { }


    public class DynamicFormShowParameter : DynamicFormOpenParameter { }

    public enum MessageBoxType
    {
        Notice,
        Advise,
        Error,
    }

    public enum MessageBoxOptions
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
        Cancel,
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
    }

    public class OpenStyle
    {
        public ShowType ShowType { get; set; } = ShowType.Default;
        public string CacheId { get; set; }
        /// <summary>The container control a form shown InContainer goes into.</summary>
        public string TagetKey { get; set; }
    }

    public enum ShowType
    {
        Default,
        Modal,
        Floating,
        NonModal,
        InContainer,
        Mobile,
        MobileOutWeb,
        Pop,
        Popup,
        BarDrawer,
        OutMk,
        AppRightMaxWidthModal,
        Mobile_Bom_Mall,
    }

    /// <summary>The result of an operation (save, delete ...).</summary>
    public interface IOperationResult
    {
        bool IsSuccess { get; set; }
        List<DynamicObject> SuccessDataEnity { get; }
        OperateResultCollection OperateResult { get; }
        List<ValidationErrorInfo> ValidationErrors { get; }
    }

    public class ValidationErrorInfo
    {
        public string Message { get; set; }
    }

    public class OperationResult : IOperationResult
    {
        public bool IsSuccess { get; set; } = true;
        public List<DynamicObject> SuccessDataEnity { get; private set; } = new List<DynamicObject>();
        public OperateResultCollection OperateResult { get; private set; } = new OperateResultCollection();
        public List<ValidationErrorInfo> ValidationErrors { get; private set; } = new List<ValidationErrorInfo>();
    }

    public class FormResult
    {
        public FormResult() { }

        public FormResult(object returnData) { this.ReturnData = returnData; }

        public object ReturnData { get; set; }
    }

    /// <summary>The paging state of an entry on the client.</summary>
    public interface IEntryState
    {
        int CurrentPageIndex { get; set; }
    }

    /// <summary>The result of an operation on one data object.</summary>
    public class OperateResult
    {
        public string Name { get; set; }
        public bool SuccessStatus { get; set; }
        public string Message { get; set; }
    }

    public class OperateResultCollection : List<OperateResult> { }

    /// <summary>Marks a plug-in the host may reload while running; the stand-in does nothing with it.</summary>
    public class HotUpdateAttribute : Attribute { }
}

namespace Kingdee.BOS.Core.List
{
    public class ListShowParameter : ListOpenParameter
    {
        public int ListType { get; set; }
        public Kingdee.BOS.Core.CommonFilter.ListRegularFilterParameter ListFilterParameter { get; set; } = new Kingdee.BOS.Core.CommonFilter.ListRegularFilterParameter();
        public long UseOrgId { get; set; }
    }
}

namespace Kingdee.BOS.Core.Bill
{
    public class BillShowParameter : Kingdee.BOS.Core.DynamicForm.DynamicFormShowParameter { }

    /// <summary>What a bill form is opened with: the show parameter's settings and the record's key.</summary>
    public class BillOpenParameter : Kingdee.BOS.Core.DynamicForm.DynamicFormOpenParameter
    {
        public BillOpenParameter() { }

        public BillOpenParameter(Kingdee.BOS.Core.DynamicForm.FormShowParameter shown)
        {
            this.FormId = shown.FormId;
            this.PageId = shown.PageId;
            this.ParentPageId = shown.ParentPageId;
            this.Status = shown.Status;
            this.OpenStyle.ShowType = shown.OpenStyle.ShowType;
            this.OpenStyle.TagetKey = shown.OpenStyle.TagetKey;
            foreach (var p in shown.CustomParams) this.CustomParams[p.Key] = p.Value;
            this.PKey = shown.PKey;
        }

        public object PkValue { get; set; }
    }
}

namespace Kingdee.BOS.Core
{
    public enum ScheduleStatus
    {
        Ready,
        Enabled,
        Disabled,
    }
}

namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public enum WeiXinOfficialAccountType
    {
        ServiceAccount,
        SubscriptionAccount,
        WeChatWork,
    }
}

namespace Kingdee.BOS.Core.Bill
{
    /// <summary>A bill's view: its style manager says which controls show and take input.</summary>
    public interface IBillView : Kingdee.BOS.Core.DynamicForm.IDynamicFormView
    {
        IStyleManager StyleManager { get; }
    }

    public interface IStyleManager
    {
        bool GetVisible(Kingdee.BOS.Core.Metadata.Appearance appearance);
        bool GetEnabled(Kingdee.BOS.Core.Metadata.Appearance appearance);
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    /// <summary>Base of every form plug-in: the host calls its event methods.</summary>
    public abstract class AbstractDynamicFormPlugIn
    {
        public IDynamicFormView View { get; set; }
        public IDynamicFormModel Model => this.View?.Model;
        public Context Context => this.View?.Context;

        public virtual void PreOpenForm(PreOpenFormEventArgs e) { }
        public virtual void OnInitialize(InitializeEventArgs e) { }
        public virtual void CreateNewData(BizDataEventArgs e) { }
        public virtual void AfterCreateNewData(EventArgs e) { }
        public virtual void AfterCreateModelData(EventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void BeforeBindData(EventArgs e) { }
        public virtual void AfterBindData(EventArgs e) { }
        public virtual void BeforeUpdateValue(BeforeUpdateValueEventArgs e) { }
        public virtual void DataChanged(DataChangedEventArgs e) { }
        public virtual void ButtonClick(ButtonClickEventArgs e) { }
        public virtual void AfterButtonClick(AfterButtonClickEventArgs e) { }
        public virtual void BarItemClick(BarItemClickEventArgs e) { }
        public virtual void ToolBarItemClick(BarItemClickEventArgs e) { }
        public virtual void EntityRowClick(EntityRowClickEventArgs e) { }
        public virtual void EntityRowDoubleClick(EntityRowClickEventArgs e) { }
        public virtual void BeforeF7Select(BeforeF7SelectEventArgs e) { }
        public virtual void AfterF7Select(AfterF7SelectEventArgs e) { }
        public virtual void OnSetBaseDataUseOrg(SetBaseDataUseOrgEventArgs e) { }
        public virtual void BeforeClosed(BeforeClosedEventArgs e) { }
        public virtual void AfterCreateNewEntryRow(CreateNewEntryEventArgs e) { }
        public virtual void BeforeDeleteRow(BeforeDeleteRowEventArgs e) { }
        public virtual void AfterDeleteRow(AfterDeleteRowEventArgs e) { }
        public virtual void AfterBarItemClick(AfterBarItemClickEventArgs e) { }
        public virtual void EntryButtonCellClick(EntryButtonCellClickEventArgs e) { }
        public virtual void BeforeDoOperation(BeforeDoOperationEventArgs e) { }
        public virtual void OnSetBusinessInfo(SetBusinessInfoArgs e) { }
        public virtual void OnSetLayoutInfo(SetLayoutInfoArgs e) { }
        public virtual void EntryBarItemClick(BarItemClickEventArgs e) { }
        public virtual void TreeNodeClick(TreeNodeArgs e) { }
        public virtual void TreeNodeDoubleClick(TreeNodeArgs e) { }
        public virtual List<TreeNode> GetTreeViewData(TreeNodeArgs e) => null;
        public virtual void AfterLoadData(EventArgs e) { }
        public virtual void AfterDoOperation(AfterDoOperationEventArgs e) { }
    }

    /// <summary>Base of the forms only administrators use; the rights check is the real host's, the stand-in adds nothing.</summary>
    public abstract class AdminDymFormPermissionPlugIn : AbstractDynamicFormPlugIn { }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class InitializeEventArgs : EventArgs
    {
        public DynamicFormOpenParameter Paramter { get; set; }
    }

    public class PreOpenFormEventArgs : EventArgs
    {
        public Context Context { get; set; }
        public FormShowParameter OpenParameter { get; set; }
        public bool Cancel { get; set; }
        public IDynamicFormView ParentView { get; set; }
    }

    public class BizDataEventArgs : EventArgs
    {
        public DynamicObject BizDataObject { get; set; }
    }

    public class BeforeUpdateValueEventArgs : EventArgs
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public int Row { get; set; }
        public bool Cancel { get; set; }
    }

    public class DataChangedEventArgs : EventArgs
    {
        public Field Field { get; set; }
        public string Key => this.Field?.Key;
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public int Row { get; set; }
    }

    public class ButtonClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string MenuKey { get; set; }
        public bool Cancel { get; set; }
    }

    public class AfterButtonClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string MenuKey { get; set; }
    }

    public class BarItemClickEventArgs : EventArgs
    {
        public string BarItemKey { get; set; }
        /// <summary>The menu (control) of the item; the item's key when the client names none.</summary>
        public string MenuId { get => _menuId ?? this.BarItemKey; set => _menuId = value; }
        private string _menuId;
        public bool Cancel { get; set; }
    }

    public class EntityRowClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Row { get; set; }
    }

    public class BeforeF7SelectEventArgs : EventArgs
    {
        public string FieldKey { get; set; }
        public BaseDataField BaseDataField { get; set; }
        public DynamicFormShowParameter DynamicFormShowParameter { get; set; }
        public int Row { get; set; }
        public bool Cancel { get; set; }
        public ListShowParameterFilter ListFilterParameter { get; set; } = new Kingdee.BOS.Core.CommonFilter.ListRegularFilterParameter();
    }

    public class ListShowParameterFilter
    {
        public string Filter { get; set; }
        public string OrderBy { get; set; }
    }

    public class AfterF7SelectEventArgs : EventArgs
    {
        public string FieldKey { get; set; }
        public int Row { get; set; }
        public bool Cancel { get; set; }
        public List<DynamicObject> SelectRows { get; set; }
    }

    public class SetBaseDataUseOrgEventArgs : EventArgs
    {
        public string FieldKey { get; set; }
    }

    public class BeforeClosedEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>A click on a calendar: the day tapped, or the month or week shown (StartDate to EndDate).</summary>
    public class CalendarViewClickEventArgs : EventArgs
    {
        public CalendarViewClickEventArgs(string key, string calendarDate)
        {
            this.Key = key;
            this.CalendarDate = calendarDate;
        }

        public string Key { get; set; }
        public string CalendarDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class TabItemSelectedChangeEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int TabIndex { get; set; }
    }

    public class TableFieldRowClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public int Row { get; set; }
    }

    /// <summary>Before a report table field loads its rows: SQL is the report's query, which a plug-in may add to.</summary>
    public class BeforeLoadReportDataEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string SQL { get; set; }
    }

    /// <summary>A request the client's page sends to the form: its key and value.</summary>
    public class MobileClientRequestEventArgs : EventArgs
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    public class CreateNewEntryEventArgs : EventArgs
    {
        public Entity Entity { get; set; }
        public int Row { get; set; }
    }

    public class BeforeDeleteRowEventArgs : EventArgs
    {
        public string EntityKey { get; set; }
        public int Row { get; set; }
        public bool Cancel { get; set; }
    }

    public class AfterDeleteRowEventArgs : EventArgs
    {
        public string EntityKey { get; set; }
        public int Row { get; set; }
        public DynamicObject DataEntity { get; set; }
    }

    public class SetBusinessInfoArgs : EventArgs
    {
        public BusinessInfo BusinessInfo { get; set; }
        public BusinessInfo BillBusinessInfo { get; set; }
    }

    public class SetLayoutInfoArgs : EventArgs
    {
        public LayoutInfo LayoutInfo { get; set; }
    }

    public class AfterBarItemClickEventArgs : EventArgs
    {
        public string BarItemKey { get; set; }
    }

    public class EntryButtonCellClickEventArgs : EventArgs
    {
        public string FieldKey { get; set; }
        public int Row { get; set; }
    }

    public class TreeNodeArgs : EventArgs
    {
        public string NodeId { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    /// <summary>A control of the view: what code sets on it goes into the log.</summary>
    public class Control
    {
        public string Key { get; set; }
        public IDynamicFormView View { get; set; }

        /// <summary>
        /// In this stub each setting only becomes a log line of the key, the setting and its JSON
        /// value; nothing is sent to the client, where the platform's controls change what the user
        /// sees.
        /// </summary>
        protected void Write(string what, object value) => Host.Write(this.Key + "." + what + " " + Host.ToJson(value));

        public virtual void SetCustomPropertyValue(string property, object value) => this.Write(property, value);

        public virtual void SetVisible(bool visible) => this.Write("visible", visible);

        public virtual bool Enabled { set => this.Write("enabled", value); }

        public virtual bool Visible { set => this.Write("visible", value); }

        public virtual string Text { set => this.Write("text", value); }

        public virtual void SetValue(object value) => this.Write("value", value);

        /// <summary>
        /// The key argument is not used in this stub; the log line carries the control's own key
        /// and the flag.
        /// </summary>
        public virtual void SetEnabled(string key, bool enabled) => this.Write("enabled", enabled);

        private Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance _appearance;

        /// <summary>The control's look; what code sets on it goes into the log.</summary>
        public Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance ControlAppearance
            => _appearance ?? (_appearance = this.View?.LayoutInfo?.GetAppearance(this.Key) as Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance ?? new Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance { Key = this.Key });

        public virtual void SetLeft(int left) => this.Write("left", left);

        public virtual void SetFocus() => Host.Write(this.Key + ".focus");
    }

    public class ComboFieldEditor : Control
    {
        public void SetComboItems(List<EnumItem> items) => this.Write("items", items.Select(i => new { i.Value, Caption = Convert.ToString(i.Caption) }));
    }

    public class EntryGrid : Control
    {
        public void SelectRows(int[] rows) => this.Write("selectrows", rows);

        public void SetCellsForecolor(string fieldKey, List<KeyValuePair<int, string>> rowColors) => this.Write(fieldKey + ".forecolor", rowColors.Select(c => c.Key + " " + c.Value));

        public void SetFocusRowIndex(int row) => this.Write("focusrow", row);
    }

    public class ListView : Control
    {
        public void SetItems<T>(List<T> items) => this.Write("items", items);
    }

    public class Button : Control
    {
        public void SetIconUrl(string url) => this.Write("icon", url);

        public void SetImageUrl(string url) => this.Write("image", url);
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    using Kingdee.BOS.Core.Bill.PlugIn.Args;

    /// <summary>Base of the bill plug-ins: the host calls BeforeSave before it saves the data object.</summary>
    public abstract class AbstractBillPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void BeforeSave(BeforeSaveEventArgs e) { }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class LoadDataEventArgs : EventArgs { }

    public class BeforeSaveEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Kingdee.BOS.Core.Base.PlugIn
{
    /// <summary>Base of the base data plug-ins.</summary>
    public abstract class AbstractBasePlugIn : Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn { }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class ControlAppearance : Appearance
    {

        /// <summary>
        /// In this stub, colours set here are only logged under the appearance's key and cannot be
        /// read back.
        /// </summary>
        public string BackColor { set => Host.Write(this.Key + ".backcolor " + Host.ToJson(value)); }

        public string TextColor { set => Host.Write(this.Key + ".textcolor " + Host.ToJson(value)); }

        public string Container { get; set; }
        public string EntityKey { get; set; }
        public new LocaleValue Width { get; set; }
        public new LocaleValue Height { get; set; }
        public object Font { get; set; }
        public int ZOrderIndex { get; set; }
        public string Margin { get; set; }
        public string Padding { get; set; }
        public LocaleValue Caption { get; set; }
        public int TitleAlign { get; set; }
        public int TextAlign { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    /// <summary>Base of the plug-ins that take part in building a form's controls.</summary>
    public abstract class AbstractDynamicWebFormBuilderPlugIn : AbstractDynamicFormPlugIn
    {
        public virtual void CreateControl(CreateControlEventArgs e) { }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    /// <summary>A control being built: its appearance and the JSON the client receives.</summary>
    public class CreateControlEventArgs : EventArgs
    {
        public Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance ControlAppearance { get; set; }
        public Kingdee.BOS.JSON.JSONObject Control { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    /// <summary>An operation (save, submit ...) the user starts; a cancel stops it.</summary>
    public class BeforeDoOperationEventArgs : EventArgs
    {
        public FormOperationHolder Operation { get; set; } = new FormOperationHolder();
        public bool Cancel { get; set; }
    }

    public class FormOperationHolder
    {
        public FormOperation FormOperation { get; set; } = new FormOperation();
    }

    public class FormOperation
    {
        public string Operation { get; set; }
    }
}
