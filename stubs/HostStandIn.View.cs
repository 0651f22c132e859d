// Stand-in for the host platform (not the real thing): the form view, which keeps the log of what a
// user would see, and the model, which holds the form's data object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.PlugIn;
using Kingdee.BOS.Mobile.Metadata.ControlDataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;

namespace HostStandIn
{
    public class FormView : IMobileView
    {
        protected Host Host { get; private set; }
        private readonly Dictionary<string, Control> _controls = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        private Action<FormResult> _callback;
        private FormResult _result;
        private BusinessInfo _businessInfo;
        private LayoutInfo _layoutInfo;

        public List<AbstractDynamicFormPlugIn> PlugIns { get; private set; } = new List<AbstractDynamicFormPlugIn>();
        public FormMetadata Metadata { get; private set; }
        public Context Context => this.Host.Context;
        public IDynamicFormModel Model { get; protected set; }
        public string PageId { get; private set; }
        public IDynamicFormView ParentFormView { get; private set; }
        public FormShowParameter OpenParameter { get; private set; }
        public BusinessInfo BusinessInfo => _businessInfo ?? this.Metadata.BusinessInfo;
        public LayoutInfo LayoutInfo => _layoutInfo ?? this.Metadata.GetLayoutInfo();
        public bool IsClosed { get; private set; }

        /// <summary>The data file's description of this form (null when it has none).</summary>
        public JObject Description
        {
            get
            {
                JObject desc;
                return this.Host.Forms.TryGetValue(this.OpenParameter.FormId ?? "", out desc) ? desc : null;
            }
        }

        internal void Init(Host host, FormMetadata meta, FormShowParameter parameter, FormView parent, Action<FormResult> callback)
        {
            this.Host = host;
            this.Metadata = meta;
            this.OpenParameter = parameter;
            this.ParentFormView = parent;
            this.PageId = parameter.PageId ?? host.NextPageId();
            parameter.PageId = this.PageId;
            _callback = callback;
            this.Model = this.CreateModel();
        }

        protected virtual IDynamicFormModel CreateModel() => new Model(this);

        internal void AddPlugIn(AbstractDynamicFormPlugIn plugin)
        {
            plugin.View = this;
            this.PlugIns.Add(plugin);
        }

        /// <summary>The platform's opening events, in order.</summary>
        internal virtual void RunOpeningEvents()
        {
            var pre = new PreOpenFormEventArgs { Context = this.Context, OpenParameter = this.OpenParameter, ParentView = this.ParentFormView ?? this };
            this.Fire(p => p.PreOpenForm(pre));
            if (pre.Cancel) { this.Close(); return; }
            var setInfo = new SetBusinessInfoArgs();
            this.Fire(p => p.OnSetBusinessInfo(setInfo));
            _businessInfo = setInfo.BusinessInfo;
            var setLayout = new SetLayoutInfoArgs();
            this.Fire(p => p.OnSetLayoutInfo(setLayout));
            _layoutInfo = setLayout.LayoutInfo;
            this.Fire(p => p.OnInitialize(new InitializeEventArgs { Paramter = this.OpenParameter as DynamicFormOpenParameter }));
            this.BuildControls();
            var biz = new BizDataEventArgs();
            this.Fire(p => p.CreateNewData(biz));
            var model = this.Model as Model;
            if (biz.BizDataObject != null && model != null) model.DataObject = biz.BizDataObject;
            // A record's key: the one it was shown with, or the one a bill plug-in set on opening.
            var pk = (object)this.OpenParameter.PKey ?? (this.OpenParameter as Kingdee.BOS.Core.Bill.BillOpenParameter)?.PkValue;
            var stored = pk == null || model == null ? null : Kingdee.BOS.ServiceHelper.BusinessDataServiceHelper.LoadSingle(this.Context, pk, this.BusinessInfo);
            if (stored != null) model.DataObject = stored;
            this.Fire(p => p.AfterCreateNewData(EventArgs.Empty));
            if (stored != null) this.Fire(p => p.AfterLoadData(EventArgs.Empty));
            this.Fire(p => p.AfterCreateModelData(EventArgs.Empty));
            this.Fire(p => p.OnLoad(EventArgs.Empty));
            this.Bind();
        }

        protected void Bind()
        {
            var model = this.Model as Model;
            if (model != null) model.Replaced = false;
            this.Fire(p => p.BeforeBindData(EventArgs.Empty));
            this.LoadReports();
            this.Fire(p => p.AfterBindData(EventArgs.Empty));
        }

        internal void Fire(Action<AbstractDynamicFormPlugIn> call)
        {
            foreach (var p in this.PlugIns.ToList())
                if (!this.IsClosed || p == null) call(p);
        }

        /// <summary>Calls an event method of the plug-ins with its arguments read from JSON.</summary>
        public object Raise(string method, JToken json)
        {
            if (this.ClientPart(method, json)) return null;
            // The arguments are built once, also for a form with no plug-in, whose host still handles the event.
            var first = EventMethod(this.PlugIns.FirstOrDefault()?.GetType() ?? typeof(AbstractDynamicFormPlugIn), method);
            object args = first == null ? null : Host.BuildArgs(method, first.GetParameters()[0].ParameterType, json);
            if (args != null) this.Prepare(args);
            foreach (var plugin in this.PlugIns.ToList())
            {
                var m = EventMethod(plugin.GetType(), method) ?? throw new ArgumentException("No event method " + method);
                try
                {
                    var result = m.Invoke(plugin, new[] { args });
                    // What an event method returns (tree nodes, ...) goes to the client.
                    if (m.ReturnType != typeof(void)) HostStandIn.Host.Write(method + " " + HostStandIn.Host.ToJson(result));
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            var cancel = args?.GetType().GetProperty("Cancel");
            if (cancel != null && cancel.PropertyType == typeof(bool) && (bool)cancel.GetValue(args)) HostStandIn.Host.Write("cancelled " + method);
            else
            {
                if (method == "BarItemClick" && string.Equals((string)json?["BarItemKey"], "tbSave", StringComparison.OrdinalIgnoreCase) && this.PlugIns.Any(p => p is Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn || p is AbstractMobileBillPlugin))
                    this.Save();
                if (!this.OpenFlexEditor(args as BeforeF7SelectEventArgs)) this.AfterEvent(method, args);
            }
            return args;
        }

        private static MethodInfo EventMethod(Type type, string method)
            => type.GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 1);

        /// <summary>A user's edit of a field: BeforeUpdateValue first, a cancel stops it.</summary>
        public void UserEdit(string key, object value, int row)
        {
            var before = new BeforeUpdateValueEventArgs { Key = key, Value = value, Row = row };
            this.Fire(p => p.BeforeUpdateValue(before));
            if (before.Cancel) { Host.Write("edit cancelled " + key); return; }
            this.Model.SetValue(key, before.Value, row);
        }

        public T GetControl<T>(string key) where T : Control, new()
        {
            Control c;
            if (!_controls.TryGetValue(key, out c) || !(c is T))
            {
                c = new T { Key = key, View = this };
                _controls[key] = c;
            }
            return (T)c;
        }

        public Control GetControl(string key) => this.GetControl<Control>(key);

        public void ShowForm(FormShowParameter parameter) => this.ShowForm(parameter, null);

        public void ShowForm(FormShowParameter parameter, Action<FormResult> callback)
        {
            var custom = parameter.CustomParams.Count > 0 ? " " + HostStandIn.Host.ToJson(parameter.CustomParams) : "";
            var style = parameter.OpenStyle.ShowType != ShowType.Default ? " " + parameter.OpenStyle.ShowType : "";
            HostStandIn.Host.Write("showform " + parameter.FormId + " (" + parameter.GetType().Name + ")" + style + custom + (parameter.PKey != null ? " pkey=" + parameter.PKey : ""));
            // A bound form, or one shown in a container of this form, opens as a child.
            if (this.Host.Plugins.ContainsKey(parameter.FormId ?? "") || parameter.OpenStyle.ShowType == ShowType.InContainer)
            {
                this.Host.Open(parameter, null, this, callback);
            }
            else if (callback != null)
            {
                this.Host.Waiting.Add(json => callback(new FormResult(json is JContainer ? Kingdee.BOS.JSON.JSONConvert.FromToken(json, null) : Store.FromJson(json))));
            }
        }

        public void ReturnToParentWindow(FormResult result)
        {
            HostStandIn.Host.Write("return " + HostStandIn.Host.ToJson(result?.ReturnData));
            _result = result;
        }

        public void Close()
        {
            if (this.IsClosed) return;
            var before = new BeforeClosedEventArgs();
            this.Fire(p => p.BeforeClosed(before));
            if (before.Cancel) return;
            this.IsClosed = true;
            HostStandIn.Host.Write("close " + this.OpenParameter.FormId);
            this.Host.OpenForms.Remove(this);
            this.Host.Embedded.Remove(this);
            _callback?.Invoke(_result ?? new FormResult(null));
        }

        public virtual void Refresh()
        {
            HostStandIn.Host.Write("refresh " + this.OpenParameter.FormId);
            this.Bind();
        }

        /// <summary>Redraws the form; after its data object was replaced, that means binding the new data.</summary>
        public void UpdateView()
        {
            HostStandIn.Host.Write("updateview");
            if ((this.Model as Model)?.Replaced == true) this.Bind();
        }

        /// <summary>
        /// Only logs the field key; unlike the platform, the field's control is not redrawn.
        /// </summary>
        public void UpdateView(string key) => HostStandIn.Host.Write("updateview " + key);

        public void UpdateView(string key, int row) => HostStandIn.Host.Write("updateview " + key + "[" + row + "]");

        /// <summary>
        /// This and the other client calls below (messages, location, scanning, printing, pictures,
        /// script calls) only write a line to the log; unlike the platform, nothing is shown on or
        /// sent to a mobile client.
        /// </summary>
        public void ShowMessage(string message) => HostStandIn.Host.Write("message: " + message);

        public void ShowErrMessage(string message) => HostStandIn.Host.Write("error: " + message);

        public void ShowWarnningMessage(string message) => HostStandIn.Host.Write("warning: " + message);

        public void AddAction(string action, object value) => HostStandIn.Host.Write("action " + action + " " + HostStandIn.Host.ToJson(value));

        public void ShowWorkflowRouterPath(string procInstId, string title) => HostStandIn.Host.Write("workflowpath " + procInstId + " " + title);

        public void LocateMobileClient(string type, bool withAddress) => HostStandIn.Host.Write("locate " + type + " " + withAddress.ToString().ToLowerInvariant());

        public void PoiSearch(LatLng latLng, string keyword) => HostStandIn.Host.Write("poisearch " + latLng.latitude + "," + latLng.longitude + " " + keyword);

        public void GetMobileMessageData(Kingdee.BOS.JSON.JSONArray query) => HostStandIn.Host.Write("getmessages " + HostStandIn.Host.ToJson(query));

        public void OpenMobileMessagepage() => HostStandIn.Host.Write("openmessagepage");

        public void MobilePrint(Kingdee.BOS.Mobile.Printer.Entities.PrintEntity entity) => HostStandIn.Host.Write("print " + HostStandIn.Host.ToJson(entity));

        public void CodeScan() => HostStandIn.Host.Write("codescan");

        public void ShowSelectPicWindow(string key, string mode) => HostStandIn.Host.Write("selectpic " + key + " " + mode);

        public BusinessInfo BillBusinessInfo => this.BusinessInfo;

        /// <summary>
        /// The message box type is ignored in this stub, while the platform uses it to choose the
        /// kind of box it shows.
        /// </summary>
        public void ShowMessage(string message, MessageBoxType type) => HostStandIn.Host.Write("message: " + message);

        /// <summary>A message box with a callback: answered by the newest `return` ("OK", "Yes", ...), one of the buttons its options offer.</summary>
        public void ShowMessage(string message, MessageBoxOptions options, Action<MessageBoxResult> callback, string title = "", MessageBoxType type = MessageBoxType.Notice)
        {
            HostStandIn.Host.Write("message: " + message);
            if (callback != null) this.Host.Waiting.Add(json =>
            {
                var result = (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), (string)json ?? "None", true);
                // The options' name lists the buttons offered (OKCancel: OK and Cancel); no other answers the box.
                if (result != MessageBoxResult.None && !options.ToString().Contains(result.ToString())) throw new InvalidOperationException("The message box offers no " + result + " button.");
                callback(result);
            });
        }

        /// <summary>
        /// The type argument is ignored here; only the message and title reach the log.
        /// </summary>
        public void ShowErrMessage(string message, string title, MessageBoxType type = MessageBoxType.Notice)
            => HostStandIn.Host.Write("error: " + message + (string.IsNullOrEmpty(title) ? "" : " (" + title + ")"));

        /// <summary>
        /// The extension is ignored and nothing is downloaded; only the url is logged, unlike the
        /// platform, which hands the file to the client.
        /// </summary>
        public void DownLoadFile(string url, string extension) => HostStandIn.Host.Write("download " + url);

        /// <summary>Values a form keeps for its child forms; a top-level form starts with the data file's session.</summary>
        public Dictionary<string, object> Session => _session ?? (_session = this.ParentFormView == null ? new Dictionary<string, object>(this.Host.Session) : new Dictionary<string, object>());

        private Dictionary<string, object> _session;

        private readonly Dictionary<string, IEntryState> _entryStates = new Dictionary<string, IEntryState>(StringComparer.OrdinalIgnoreCase);

        public IEntryState GetEntryState(string entityKey)
        {
            IEntryState state;
            if (!_entryStates.TryGetValue(entityKey, out state)) _entryStates[entityKey] = state = new EntryState();
            return state;
        }

        private class EntryState : IEntryState
        {
            public int CurrentPageIndex { get; set; }
        }

        /// <summary>Loads the report table fields that the form description names ("reports": {key: SQL}).</summary>
        private void LoadReports()
        {
            foreach (var report in (this.Description?["reports"] as JObject ?? new JObject()).Properties())
                this.ReLoadReportData(report.Name);
        }

        /// <summary>Runs a report table field's SQL (BeforeLoadReportData may add to it) and puts its rows in the field as table JSON, each row a list of {column: value} cells.</summary>
        public void ReLoadReportData(string key)
        {
            var e = new BeforeLoadReportDataEventArgs { Key = key, SQL = (string)this.Description?["reports"]?[key] };
            this.Fire(p => (p as AbstractMobilePlugin)?.BeforeLoadReportData(e));
            HostStandIn.Host.Write("report " + key + ": " + e.SQL);
            var select = System.Text.RegularExpressions.Regex.Match(e.SQL ?? "", @"^\s*select\s+(.*?)\s+from\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            var columns = select.Groups[1].Value.Split(',').Select(c => c.Trim().Split(' ', '.').Last()).ToList();
            var rows = new JArray();
            foreach (var r in Sql.Select(e.SQL ?? ""))
                rows.Add(new JArray((columns.Contains("*") ? r.Keys.ToList() : columns).Select(c => new JObject { [c] = r[c] == null ? JValue.CreateNull() : JToken.FromObject(Store.ToPlain(r[c])) })));
            this.Model.BeginIniti();
            this.Model.SetValue(key, new JObject { ["rows"] = rows }.ToString(Newtonsoft.Json.Formatting.None));
            this.Model.EndIniti();
        }

        public void InvokeMobileClientJsMethod(string method, object data) => HostStandIn.Host.Write("js " + method + " " + HostStandIn.Host.ToJson(data));

        /// <summary>
        /// The stylesheet name is ignored and nothing is loaded; only the path is logged.
        /// </summary>
        public void AddCustomStylesheet(string path, string name) => HostStandIn.Host.Write("stylesheet " + path);

        public void SetActivePageClassName(string className) => HostStandIn.Host.Write("pageclass " + className);

        /// <summary>
        /// The fragment data is ignored; only the path is logged, and no HTML reaches a client.
        /// </summary>
        public void AddHtmlFragments(string path, string data) => HostStandIn.Host.Write("html " + path);

        public void SetControlCustomProperty(string key, string property, object value) => this.GetControl(key).SetCustomPropertyValue(property, value);

        public void SendDynamicFormAction(IDynamicFormView view) => HostStandIn.Host.Write("sendactions " + view.OpenParameter.FormId);

        public void SetFormTitle(string title) => HostStandIn.Host.Write("title " + title);

        public void ReturnToParentWindow(object returnData) => this.ReturnToParentWindow(new FormResult(returnData));

        /// <summary>F7 on a flex field of a row opens its pop-up (bound to the field's editForm) with the row's attributes.</summary>
        private bool OpenFlexEditor(BeforeF7SelectEventArgs e)
        {
            var field = this.BusinessInfo.GetField(e?.FieldKey) as RelatedFlexGroupField;
            if (field == null) return false;
            var parameter = new DynamicFormShowParameter { FormId = field.EditForm };
            parameter.CustomParams["__objList"] = field.Items.Select(k => new DynamicObject { ["FDataFieldName"] = k }).ToList();
            parameter.CustomParams["__flexfieldapp"] = field.CreateAppearance();
            parameter.CustomParams["__rowIndex"] = e.Row;
            parameter.CustomParams[FormConst.PlugIns] = this.PlugIns.ToList();
            HostStandIn.Host.Write("showform " + field.EditForm + " flex " + field.Key + "[" + e.Row + "]");
            this.Host.Open(parameter, null, this);
            return true;
        }

        public void RemovePlugIn(AbstractDynamicFormPlugIn plugIn) => this.PlugIns.Remove(plugIn);

        /// <summary>Builds a control for each field of the form through the builder plug-ins, and sends it to the client.</summary>
        private void BuildControls()
        {
            var builders = this.PlugIns.OfType<AbstractDynamicWebFormBuilderPlugIn>().ToList();
            if (builders.Count == 0) return;
            foreach (var field in this.BusinessInfo.Fields.ToList())
            {
                var args = new CreateControlEventArgs { ControlAppearance = new Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance { Key = field.Key }, Control = new Kingdee.BOS.JSON.JSONObject { ["key"] = field.Key, ["item"] = new Kingdee.BOS.JSON.JSONObject() } };
                foreach (var builder in builders) builder.CreateControl(args);
                HostStandIn.Host.Write("control " + field.Key + " " + HostStandIn.Host.ToJson(args.Control));
            }
        }

        /// <summary>An open form (or one shown in a container) by its page id.</summary>
        public IDynamicFormView GetView(string pageId) => this.Host.OpenForms.Concat(this.Host.Embedded).LastOrDefault(v => v.PageId == pageId && !v.IsClosed);

        /// <summary>
        /// The client's part of an event, before the plug-ins get it: a row click selects the row of
        /// that list control (a second click clears it); CreateNewEntryRow and DeleteEntryRow
        /// {Key, Row} are the user's grid buttons, done by the host (true: no plug-in method).
        /// </summary>
        protected virtual bool ClientPart(string method, JToken json)
        {
            var key = (string)(json as JObject)?["Key"];
            var row = (int?)(json as JObject)?["Row"] ?? 0;
            if (method == "EntityRowClick" && !string.IsNullOrEmpty(key))
            {
                this.GetControl<Kingdee.BOS.Mobile.PlugIn.ControlModel.MobileListViewControl>(key).ClickRow(row - 1, false);
                // The mobile client counts list rows from 1, a bill's grid from 0.
                ((Model)this.Model).CurrentRows[key] = this.PlugIns.Any(p => p is Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn) ? row : row - 1;
            }
            if (method == "CreateNewEntryRow") this.Model.CreateNewEntryRow(key);
            if (method == "DeleteEntryRow")
            {
                var before = new BeforeDeleteRowEventArgs { EntityKey = key, Row = row };
                this.Fire(p => p.BeforeDeleteRow(before));
                if (before.Cancel) { HostStandIn.Host.Write("cancelled " + method); return true; }
                var data = ((Model)this.Model).Rows(this.BusinessInfo.GetOrAddEntity(key))[row];
                this.Model.DeleteEntryRow(key, row);
                this.Fire(p => p.AfterDeleteRow(new AfterDeleteRowEventArgs { EntityKey = key, Row = row, DataEntity = data }));
            }
            return method == "CreateNewEntryRow" || method == "DeleteEntryRow";
        }

        /// <summary>The host's part after an event: a lookup not cancelled shows the records its filter lets through.</summary>
        protected virtual void AfterEvent(string method, object args)
        {
            var f7 = args as BeforeF7SelectEventArgs;
            if (f7 == null) return;
            var formId = (this.BusinessInfo.GetField(f7.FieldKey) as BaseDataField)?.LookUpObjectFormId ?? f7.FieldKey;
            var rows = this.Host.Store.Query(formId, f7.ListFilterParameter?.Filter);
            HostStandIn.Host.Write("lookup " + formId + " [" + string.Join(",", rows.Select(r => r[0])) + "]");
        }

        public void UpdateValue(string key, int row, object value) => this.Model.SetValue(key, value, row);

        public void SetItemValueByID(string key, object id, int row) => this.Model.SetItemValueByID(key, id, row);

        public void SetItemValueByNumber(string key, string number, int row) => this.Model.SetItemValueByNumber(key, number, row);

        /// <summary>
        /// Empty body: unlike the platform, no pending actions of the given view are sent, and
        /// nothing is logged.
        /// </summary>
        public void SendAynDynamicFormAction(IDynamicFormView view) { }

        public Control GetMainBarItem(string key) => this.GetControl<Control>(key);

        public Control GetBarItem(string controlKey, string key) => this.GetControl<Control>(controlKey + "." + key);

        /// <summary>Fills what an event's arguments take from the view: a lookup's field and list.</summary>
        protected virtual void Prepare(object args)
        {
            var f7 = args as BeforeF7SelectEventArgs;
            if (f7 != null)
            {
                f7.BaseDataField = this.BusinessInfo.GetField(f7.FieldKey) as BaseDataField;
                f7.DynamicFormShowParameter = new Kingdee.BOS.Core.List.ListShowParameter { FormId = f7.BaseDataField?.LookUpObjectFormId };
            }
        }

        /// <summary>A bill's save: BeforeSave on the plug-ins, the operation's validators and plug-ins (an interaction stops it), then the data object goes to the store, then AfterSave and AfterDoOperation.</summary>
        private void Save()
        {
            var e = new Kingdee.BOS.Core.Bill.PlugIn.Args.BeforeSaveEventArgs();
            this.Fire(p => (p as Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn)?.BeforeSave(e));
            if (e.Cancel) { HostStandIn.Host.Write("save cancelled"); return; }
            if (!Operation.BeginSave(this)) return;
            this.Model.Save();
            this.Fire(p => (p as AbstractMobileBillPlugin)?.AfterSave(new Kingdee.BOS.Core.Bill.PlugIn.Args.AfterSaveEventArgs()));
            this.Fire(p => p.AfterDoOperation(new AfterDoOperationEventArgs()));
        }

        /// <summary>The group and child rows the user selected in each expandable list, by its control key in lower case.</summary>
        public Dictionary<string, List<int>> ExpandableListSelectedGroupRows { get; } = new Dictionary<string, List<int>>();

        public Dictionary<string, List<int>> ExpandableListSelectedChildRows { get; } = new Dictionary<string, List<int>>();
    }

    /// <summary>Holds the form's data object; SetValue from code raises DataChanged when the value changes, except between BeginIniti and EndIniti.</summary>
    public class Model : IDynamicFormModel
    {
        private readonly FormView _view;
        private int _initi;

        public Model(FormView view)
        {
            _view = view;
            this.DataObject = new DynamicObject(new Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType(view.Metadata.Id));
            foreach (var entry in this.BusinessInfo.Entitys.OfType<EntryEntity>()) this.Rows(entry);
            foreach (var entity in view.Metadata.BusinessInfo.Entrys)
                for (int i = 0; i < entity.NewRows; i++) this.Rows(entity).Add(new DynamicObject());
        }

        private DynamicObject _dataObject;

        public DynamicObject DataObject
        {
            get { return _dataObject; }
            set { _dataObject = value; this.Replaced = true; }
        }

        /// <summary>Whether the data object was replaced since the form last bound its data.</summary>
        internal bool Replaced { get; set; }

        public BusinessInfo BusinessInfo => _view.BusinessInfo;

        public DynamicObjectCollection Rows(Entity entity)
        {
            var name = entity.EntryName ?? entity.Key;
            var coll = this.DataObject[name] as DynamicObjectCollection;
            if (coll == null) this.DataObject[name] = coll = new DynamicObjectCollection(null, this.DataObject);
            return coll;
        }

        private DynamicObject Target(Field field, int row, bool create)
        {
            if (!(field.Entity is EntryEntity)) return this.DataObject;
            var rows = this.Rows(field.Entity);
            if (row < 0) row = 0;
            while (create && rows.Count <= row) rows.Add(new DynamicObject());
            return row < rows.Count ? rows[row] : null;
        }

        public object GetValue(string key) => this.GetValue(key, -1);

        public object GetValue(Field field) => this.GetValue(field.Key, -1);

        public object GetValue(string key, int row)
        {
            var field = this.BusinessInfo.GetOrAddField(key, row >= 0);
            return this.Target(field, row, false)?[field.PropertyName];
        }

        public void SetValue(string key, object value) => this.SetValue(key, value, -1);

        public void SetValue(string key, object value, int row)
        {
            var field = this.BusinessInfo.GetOrAddField(key, row >= 0);
            var target = this.Target(field, row, true);
            var old = target[field.PropertyName];
            var given = value;
            if (field is BaseDataField && value != null && !(value is DynamicObject) && !(value is DynamicObjectCollection))
            {
                // A base data field set by id holds the stored record of that id.
                value = Record(field, value);
                target[field.PropertyName + "_Id"] = given;
            }
            target[field.PropertyName] = value;
            HostStandIn.Host.Write("value " + key + (row >= 0 ? "[" + row + "]" : "") + " = " + HostStandIn.Host.ToJson(value));
            if (_initi == 0 && !Equals(Convert.ToString(old), Convert.ToString(value)) || _initi == 0 && (old == null) != (value == null))
                _view.Fire(p => p.DataChanged(new DataChangedEventArgs { Field = field, NewValue = given, OldValue = old, Row = row }));
        }

        /// <summary>Sets a base data field to the stored record of that id (or a bare record holding the id); a null id clears it.</summary>
        public void SetItemValueByID(string key, object id, int row = -1)
        {
            var field = this.BusinessInfo.GetOrAddField(key, row >= 0);
            var record = id == null ? null : Record(field, id);
            this.Target(field, row, true)[field.PropertyName + "_Id"] = id;
            this.SetValue(key, record, row);
        }

        /// <summary>The stored record of an id in the field's lookup form (else the form of its key), or a bare record holding the id.</summary>
        private static DynamicObject Record(Field field, object id)
            => HostStandIn.Host.Current.Store.Find((field as BaseDataField)?.LookUpObjectFormId ?? field.Key, id) ?? new DynamicObject { ["Id"] = id };

        public int GetEntryRowCount(string entityKey) => this.Rows(this.BusinessInfo.GetOrAddEntity(entityKey)).Count;

        public void CreateNewEntryRow(string entityKey)
        {
            var entity = this.BusinessInfo.GetOrAddEntity(entityKey);
            var rows = this.Rows(entity);
            var data = new DynamicObject();
            foreach (var f in entity.Fields.Where(f => f.DefaultValue != null)) data[f.PropertyName] = f.DefaultValue;
            rows.Add(data);
            HostStandIn.Host.Write("newrow " + entityKey);
            _view.Fire(p => p.AfterCreateNewEntryRow(new CreateNewEntryEventArgs { Entity = entity, Row = rows.Count - 1 }));
        }

        public void InsertEntryRow(string entityKey, int row)
        {
            this.Rows(this.BusinessInfo.GetOrAddEntity(entityKey)).Insert(row, new DynamicObject());
            HostStandIn.Host.Write("newrow " + entityKey + "[" + row + "]");
        }

        /// <summary>Stores a copy of the data object under the form id (a new one gets the next id).</summary>
        public IOperationResult Save(Kingdee.BOS.Orm.OperateOption option = null)
        {
            var result = new OperationResult();
            result.SuccessDataEnity.Add(HostStandIn.Host.Current.Store.SaveCopy(_view.Metadata.Id, this.DataObject));
            HostStandIn.Host.Write("saved " + _view.Metadata.Id + " " + this.DataObject[0]);
            return result;
        }

        public void BeginIniti() => _initi++;

        public void EndIniti() => _initi = Math.Max(0, _initi - 1);

        public object GetPKValue() => this.DataObject[0];

        public object GetEntryPKValue(string entityKey, int row) => this.GetEntityDataObject(this.BusinessInfo.GetOrAddEntity(entityKey), row)?[0];

        public DynamicObject GetEntityDataObject(Entity entity, int row)
        {
            var rows = this.Rows(entity);
            return row >= 0 && row < rows.Count ? rows[row] : null;
        }

        /// <summary>The user's function permissions: FuncPermission rows (UserId, PermissionItemId) grant an item on every record.</summary>
        public List<Kingdee.BOS.Core.Permission.PermissionAuthResult> FuncPermissionAuth(string[] pkIds, string permissionItemId)
        {
            var ctx = _view.Context;
            var passed = HostStandIn.Host.Current.Store.Rows("FuncPermission").Any(r => Convert.ToInt64(r["UserId"]) == ctx.UserId && Convert.ToString(r["PermissionItemId"]) == permissionItemId);
            return pkIds.Select(id => new Kingdee.BOS.Core.Permission.PermissionAuthResult { Id = id, Passed = passed }).ToList();
        }

        public void BatchCreateNewEntryRow(string entityKey, int count)
        {
            for (int i = 0; i < count; i++) this.CreateNewEntryRow(entityKey);
        }

        public bool IsFlexField(string key) => key != null && key.StartsWith("$$");

        public void DeleteEntryData(string entityKey)
        {
            this.Rows(this.BusinessInfo.GetOrAddEntity(entityKey)).Clear();
            HostStandIn.Host.Write("clearrows " + entityKey);
        }

        /// <summary>
        /// A plain property that SetValue and the row methods never set, so it keeps whatever a
        /// plug-in last assigned; in the platform the model marks itself changed when its data
        /// changes.
        /// </summary>
        public bool DataChanged { get; set; }

        public object GetValue(Field field, int row) => this.GetValue(field.Key, row);

        /// <summary>Inserts a row at the index (appends past the end); the rows keep Seq 1, 2, ...</summary>
        public void CreateNewEntryRow(Entity entity, int row)
        {
            var rows = this.Rows(entity);
            row = row < 0 || row > rows.Count ? rows.Count : row;
            rows.Insert(row, new DynamicObject());
            Renumber(rows);
            HostStandIn.Host.Write("newrow " + entity.Key + "[" + row + "]");
        }

        public void DeleteEntryRow(string entityKey, int row)
        {
            var rows = this.Rows(this.BusinessInfo.GetOrAddEntity(entityKey));
            rows.RemoveAt(row);
            Renumber(rows);
            HostStandIn.Host.Write("deleterow " + entityKey + "[" + row + "]");
        }

        public DynamicObjectCollection GetEntityDataObject(Entity entity) => this.Rows(entity);

        /// <summary>Sets a base data field to the stored record of that number (or a bare record holding the number).</summary>
        public void SetItemValueByNumber(string key, string number, int row)
        {
            var field = this.BusinessInfo.GetOrAddField(key, row >= 0);
            var form = (field as BaseDataField)?.LookUpObjectFormId ?? key;
            var record = HostStandIn.Host.Current.Store.Rows(form).FirstOrDefault(r => Convert.ToString(r["Number"]) == number) ?? new DynamicObject { ["Number"] = number };
            this.Target(field, row, true)[field.PropertyName + "_Id"] = record[0];
            this.SetValue(key, record, row);
        }

        /// <summary>The row the user last clicked in each entity.</summary>
        public Dictionary<string, int> CurrentRows { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public int GetEntryCurrentRowIndex(string entityKey) => this.CurrentRows.TryGetValue(entityKey, out var row) ? row : 0;

        public BusinessInfo BillBusinessInfo => this.BusinessInfo;

        /// <summary>The user's types: UserType of the user's SEC_User row (0 when none).</summary>
        public List<Kingdee.BOS.Core.Permission.UserType> UserTypes
        {
            get
            {
                var user = HostStandIn.Host.Current.Store.Find("SEC_User", _view.Context.UserId);
                return new List<Kingdee.BOS.Core.Permission.UserType> { (Kingdee.BOS.Core.Permission.UserType)Convert.ToInt32(user?["UserType"] ?? 0) };
            }
        }

        private static void Renumber(DynamicObjectCollection rows)
        {
            for (int i = 0; i < rows.Count; i++) rows[i]["Seq"] = i + 1;
        }
    }
}
