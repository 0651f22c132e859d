// Stand-in for the host platform (not the real thing): the in-memory store, the log of what a user
// would see, the form descriptions and the opening of forms with their plug-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HostStandIn
{
    /// <summary>The host: context, store, form descriptions, plug-in bindings and the log.</summary>
    public class Host
    {
        private static volatile Host _current;

        public static Host Current
        {
            get { return _current ?? (_current = new Host()); }
            set { _current = value; }
        }

        public Context Context { get; set; }
        public KDConfiguration Configuration { get; private set; } = new KDConfiguration();
        public Store Store { get; private set; } = new Store();
        public List<string> Log { get; private set; } = new List<string>();
        public Dictionary<string, JObject> Forms { get; private set; } = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Type> Plugins { get; private set; } = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Session values the data file gives, as a batch operation of the platform would leave them.</summary>
        public Dictionary<string, object> Session { get; private set; } = new Dictionary<string, object>();
        /// <summary>Open forms, the newest last.</summary>
        public List<FormView> OpenForms { get; private set; } = new List<FormView>();
        /// <summary>Forms shown in a container of another form.</summary>
        public List<FormView> Embedded { get; private set; } = new List<FormView>();
        /// <summary>Message boxes waiting for an answer, the newest last.</summary>
        public List<Action<JToken>> Waiting { get; private set; } = new List<Action<JToken>>();
        private readonly Dictionary<string, FormMetadata> _metadata = new Dictionary<string, FormMetadata>(StringComparer.OrdinalIgnoreCase);
        private int _pageSeq;

        public Host()
        {
            this.Context = new Context();
            _current = this;
        }

        public static void Write(string line) => Current.Log.Add(line);

        public static string ToJson(object value) => JsonConvert.SerializeObject(Store.ToPlain(value), new LocaleValueConverter());

        /// <summary>Writes a locale value as its text.</summary>
        private class LocaleValueConverter : JsonConverter<LocaleValue>
        {
            public override void WriteJson(JsonWriter writer, LocaleValue value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

            public override LocaleValue ReadJson(JsonReader reader, Type objectType, LocaleValue existingValue, bool hasExistingValue, JsonSerializer serializer) => new LocaleValue((string)reader.Value);
        }

        public FormView Top => this.OpenForms.LastOrDefault();

        /// <summary>Reads a data file: context, store, forms and plug-ins.</summary>
        public void Load(JObject data)
        {
            var ctx = data["context"] as JObject;
            if (ctx != null)
            {
                this.Context.UserId = (long?)ctx["userId"] ?? this.Context.UserId;
                this.Context.UserName = (string)ctx["userName"] ?? this.Context.UserName;
                this.Context.DataCenterName = (string)ctx["dataCenterName"] ?? this.Context.DataCenterName;
                this.Context.DBId = (string)ctx["dbId"] ?? this.Context.DBId;
                this.Context.DisplayVersion = (string)ctx["displayVersion"] ?? this.Context.DisplayVersion;
                if (ctx["locale"] != null) this.Context.UserLocale = new CultureInfo((string)ctx["locale"]);
                this.Context.CurrentOrganizationInfo.ID = (long?)ctx["orgId"] ?? this.Context.CurrentOrganizationInfo.ID;
                this.Context.CurrentOrganizationInfo.Name = (string)ctx["orgName"] ?? this.Context.CurrentOrganizationInfo.Name;
                this.Context.IsMultiOrg = (bool?)ctx["multiOrg"] ?? this.Context.IsMultiOrg;
            }
            if (data["config"] != null) Newtonsoft.Json.JsonConvert.PopulateObject(data["config"].ToString(), this.Configuration);
            foreach (var table in (data["store"] as JObject ?? new JObject()).Properties())
            {
                foreach (var row in table.Value.OfType<JObject>())
                    this.Store.Rows(table.Name).Add((DynamicObject)Store.FromJson(row));
            }
            foreach (var form in (data["forms"] as JObject ?? new JObject()).Properties())
            {
                this.Forms[form.Name] = (JObject)form.Value;
                // A form's table (for SQL) holds the same rows as the form id.
                if (form.Value["table"] != null) this.Store.Alias((string)form.Value["table"], form.Name);
            }
            foreach (var plugin in (data["plugins"] as JObject ?? new JObject()).Properties())
                this.Bind(form: plugin.Name, typeName: (string)plugin.Value);
            foreach (var value in (data["session"] as JObject ?? new JObject()).Properties())
                this.Session[value.Name] = Typed(value.Value);
        }

        public void Bind(string form, string typeName) => this.Plugins[form] = FindType(typeName);

        /// <summary>A value of a platform type written as {"type": "TypeName", "value": json}; any other JSON as the store reads it.</summary>
        public static object Typed(JToken json)
        {
            var o = json as JObject;
            if (o == null || o.Count != 2 || o["type"] == null || o["value"] == null) return Store.FromJson(json);
            var name = (string)o["type"];
            var type = AllTypes().FirstOrDefault(t => t.FullName == name || t.Name == name) ?? Type.GetType(name) ?? throw new ArgumentException("No type " + name);
            return o["value"].ToObject(type);
        }

        /// <summary>The types of the loaded assemblies.</summary>
        private static List<Type> AllTypes()
            => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } }).ToList();

        public static Type FindType(string name)
        {
            var all = AllTypes();
            return all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name && typeof(AbstractDynamicFormPlugIn).IsAssignableFrom(t))
                ?? throw new ArgumentException("No plug-in class " + name);
        }

        /// <summary>The metadata of a form, built from its description (an empty form when none is given).</summary>
        public FormMetadata GetMetadata(string formId)
        {
            FormMetadata meta;
            if (formId == null) formId = "";
            if (!_metadata.TryGetValue(formId, out meta))
            {
                JObject desc;
                this.Forms.TryGetValue(formId, out desc);
                meta = FormMetadata.Build(formId, desc ?? new JObject());
                _metadata[formId] = meta;
            }
            return meta;
        }

        public string NextPageId() => "page" + (++_pageSeq);

        /// <summary>Opens a form with a plug-in, running the platform's opening events in order.</summary>
        public FormView Open(FormShowParameter parameter, Type pluginType = null, FormView parent = null, Action<FormResult> callback = null)
        {
            Type bound;
            if (pluginType == null && this.Plugins.TryGetValue(parameter.FormId ?? "", out bound)) pluginType = bound;
            // A bill is opened with a bill open parameter made from the show parameter.
            if (pluginType != null && typeof(Kingdee.BOS.Core.Bill.PlugIn.AbstractBillPlugIn).IsAssignableFrom(pluginType) && !(parameter is Kingdee.BOS.Core.Bill.BillOpenParameter))
                parameter = new Kingdee.BOS.Core.Bill.BillOpenParameter(parameter);
            var meta = this.GetMetadata(parameter.FormId);
            if (parameter.FormMetaData == null) parameter.FormMetaData = meta;
            FormView view;
            if (parameter is Kingdee.BOS.Core.List.ListShowParameter || (pluginType != null && typeof(Kingdee.BOS.Core.List.PlugIn.AbstractListPlugIn).IsAssignableFrom(pluginType)))
                view = new Kingdee.BOS.Mobile.Web.MobileListView();
            else if (parameter is Kingdee.BOS.Mobile.PlugIn.MobileBillShowParameter || parameter is Kingdee.BOS.Core.Bill.BillShowParameter
                || (pluginType != null && typeof(Kingdee.BOS.Mobile.PlugIn.AbstractMobileBillPlugin).IsAssignableFrom(pluginType)))
                view = new Kingdee.BOS.Mobile.MobileBillView();
            else
                view = new FormView();
            view.Init(this, meta, parameter, parent, callback);
            if (pluginType != null)
            {
                var plugin = (AbstractDynamicFormPlugIn)Activator.CreateInstance(pluginType);
                view.AddPlugIn(plugin);
            }
            if (parameter.OpenStyle.ShowType == ShowType.InContainer) this.Embedded.Add(view);
            else this.OpenForms.Add(view);
            view.RunOpeningEvents();
            return view;
        }

        /// <summary>Calls an event method of the top form's plug-ins with arguments read from JSON.</summary>
        public object Raise(string method, JToken json) => this.Top.Raise(method, json);

        /// <summary>Answers the newest message box or form that waits for an answer.</summary>
        public void Answer(JToken json)
        {
            if (this.Waiting.Count == 0) throw new InvalidOperationException("Nothing waits for an answer.");
            var answer = this.Waiting[this.Waiting.Count - 1];
            this.Waiting.RemoveAt(this.Waiting.Count - 1);
            answer(json);
        }

        private static readonly string[] ClientControlEvents = { "ButtonClick", "AfterButtonClick", "LabelClick", "AfterMobileUpload", "MobileDeleteFile" };

        /// <summary>Builds the event arguments of a plug-in method from JSON, as the client would send them.</summary>
        public static object BuildArgs(string method, Type type, JToken json)
        {
            if (type == typeof(string)) return json?.Type == JTokenType.String ? (string)json : json?.ToString(Formatting.None);
            if (typeof(JToken).IsAssignableFrom(type) || type.Namespace == "Kingdee.BOS.JSON") return Store.ConvertJson(json, type);
            if (type == typeof(EventArgs)) return EventArgs.Empty;
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var args = ctor != null ? ctor.Invoke(null) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            foreach (var prop in (json as JObject ?? new JObject()).Properties())
            {
                var value = prop.Value;
                if (ClientControlEvents.Contains(method) && prop.Name.Equals("Key", StringComparison.OrdinalIgnoreCase) && value.Type == JTokenType.String)
                    value = ((string)value).ToUpperInvariant();
                // A client request's data arrives as the platform's JSON objects.
                if (method == "AfterMobileClientRequest" && prop.Name.Equals("Value", StringComparison.OrdinalIgnoreCase) && value is JContainer)
                    ((MobileClientRequestEventArgs)args).Value = Kingdee.BOS.JSON.JSONConvert.FromToken(value, null);
                else
                    SetMember(args, prop.Name, value);
            }
            return args;
        }

        public static void SetMember(object target, string name, JToken value)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    var v = Store.ConvertJson(value, p.PropertyType);
                    if (p.CanWrite) { p.SetValue(target, v); return; }
                    var backing = t.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (backing != null) { backing.SetValue(target, v); return; }
                }
                var f = t.GetField(name, flags | BindingFlags.DeclaredOnly) ?? t.GetField("_" + name, flags | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Store.ConvertJson(value, f.FieldType)); return; }
            }
            throw new ArgumentException("No member " + name + " on " + target.GetType().Name);
        }
    }

    /// <summary>The in-memory store: rows per form id or table name.</summary>
    public class Store
    {
        private readonly Dictionary<string, List<DynamicObject>> _tables = new Dictionary<string, List<DynamicObject>>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Makes a table name reach the rows of a form id.</summary>
        public void Alias(string table, string name) => _aliases[table] = name;

        public List<DynamicObject> Rows(string name)
        {
            List<DynamicObject> rows;
            string alias;
            if (name != null && _aliases.TryGetValue(name, out alias)) name = alias;
            if (!_tables.TryGetValue(name ?? "", out rows)) _tables[name ?? ""] = rows = new List<DynamicObject>();
            return rows;
        }

        /// <summary>Stores a row; a new row (no id) gets the next id.</summary>
        public DynamicObject Save(string name, DynamicObject row)
        {
            var rows = this.Rows(name);
            var pk = row[0];
            if (pk == null || pk.ToString() == "" || pk.ToString() == "0")
            {
                long next = 100001;
                foreach (var r in rows)
                {
                    long id;
                    if (r[0] != null && long.TryParse(r[0].ToString(), out id) && id >= next) next = id + 1;
                }
                row[0] = pk is string ? (object)next.ToString() : next;
                rows.Add(row);
            }
            else
            {
                var i = rows.FindIndex(r => Same(r[0], pk));
                if (i >= 0) rows[i] = row; else rows.Add(row);
            }
            return row;
        }

        /// <summary>Stores a copy of a row, so the caller's object stays its own; a new row's id is set on both.</summary>
        public DynamicObject SaveCopy(string name, DynamicObject row)
        {
            row[0] = this.Save(name, (DynamicObject)Clone(row))[0];
            return row;
        }

        /// <summary>A deep copy of a data object or a collection of rows; any other value as it is.</summary>
        public static object Clone(object value)
        {
            var row = value as DynamicObject;
            if (row != null)
            {
                var copy = new DynamicObject(row.DynamicObjectType);
                foreach (var key in row.Keys) copy.Put(key, Clone(row[key]));
                return copy;
            }
            var rows = value as DynamicObjectCollection;
            if (rows == null) return value;
            var coll = new DynamicObjectCollection(rows.DynamicCollectionItemPropertyType);
            coll.AddRange(rows.Select(r => (DynamicObject)Clone(r)));
            return coll;
        }

        public int Delete(string name, IEnumerable<object> ids)
        {
            var set = ids.Select(i => Convert.ToString(i, CultureInfo.InvariantCulture)).ToList();
            return this.Rows(name).RemoveAll(r => set.Contains(Convert.ToString(r[0], CultureInfo.InvariantCulture)));
        }

        public DynamicObject Find(string name, object id) => this.Rows(name).FirstOrDefault(r => Same(r[0], id));

        public List<DynamicObject> Query(string name, string filter, IDictionary<string, object> parameters = null)
            => this.Rows(name).Where(r => Filter.Match(r, filter, parameters)).ToList();

        public static bool Same(object a, object b) => string.Equals(Convert.ToString(Key(a), CultureInfo.InvariantCulture), Convert.ToString(Key(b), CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);

        private static object Key(object v) => v is DynamicObject ? ((DynamicObject)v)[0] : v;

        /// <summary>Converts a JSON value to the store's values: objects to DynamicObject (all-digit keys: LocaleValue), arrays to collections.</summary>
        public static object FromJson(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Object:
                    var o = (JObject)token;
                    if (o.Count == 1 && o["base64"] != null) return Convert.FromBase64String((string)o["base64"]);
                    if (o.Count > 0 && o.Properties().All(p => p.Name.All(char.IsDigit)))
                    {
                        var lv = new LocaleValue();
                        foreach (var p in o.Properties()) lv[int.Parse(p.Name)] = (string)p.Value;
                        return lv;
                    }
                    var obj = new DynamicObject();
                    foreach (var p in o.Properties()) obj[p.Name] = FromJson(p.Value);
                    return obj;
                case JTokenType.Array:
                    var coll = new DynamicObjectCollection();
                    foreach (var item in token)
                    {
                        var v = FromJson(item);
                        coll.Add(v as DynamicObject ?? new DynamicObject { ["Value"] = v });
                    }
                    return coll;
                case JTokenType.Integer:
                    var l = (long)token;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Float:
                    return (decimal)token;
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.Date:
                    return (DateTime)token;
                default:
                    return (string)token;
            }
        }

        /// <summary>Converts JSON to a given .NET type (event arguments, parameters).</summary>
        public static object ConvertJson(JToken value, Type type)
        {
            if (value == null || value.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(object)) return FromJson(value);
            if (type == typeof(DynamicObject) || type == typeof(DynamicObjectCollection)) return FromJson(value);
            if (type.Namespace == "Kingdee.BOS.JSON") return Kingdee.BOS.JSON.JSONConvert.FromToken(value, type);
            if (typeof(JToken).IsAssignableFrom(type)) return value;
            if (type == typeof(string) && value.Type != JTokenType.String) return value.ToString(Formatting.None);
            return value.ToObject(type);
        }

        /// <summary>Turns store values into plain values for JSON output.</summary>
        public static object ToPlain(object value, int depth = 0)
        {
            if (depth > 8) return "...";
            if (value is DynamicObject)
            {
                var d = (DynamicObject)value;
                var dict = new Dictionary<string, object>();
                foreach (var k in d.Keys) dict[k] = ToPlain(d[k], depth + 1);
                return dict;
            }
            if (value is LocaleValue) return value.ToString();
            if (value is string || value is JToken) return value;
            if (value is System.Collections.IDictionary)
            {
                var dict = new Dictionary<string, object>();
                foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)value) dict[Convert.ToString(e.Key)] = ToPlain(e.Value, depth + 1);
                return dict;
            }
            if (value is System.Collections.IEnumerable && !(value is byte[])) return ((System.Collections.IEnumerable)value).Cast<object>().Select(v => ToPlain(v, depth + 1)).ToList();
            if (value is DynamicObjectType) return ((DynamicObjectType)value).Name;
            return value;
        }
    }

    /// <summary>Applies the simple comparisons of a filter or a WHERE clause; a clause it can't read is logged and not applied.</summary>
    public static class Filter
    {
        private static readonly Regex Clause = new Regex(@"^\s*(?:[A-Za-z_][\w]*\.)?\[?([A-Za-z_][\w]*)\]?\s*(=|<>|!=|<=|>=|<|>|\s+not\s+in|\s+in|\s+like)\s*(.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static bool Match(DynamicObject row, string filter, IDictionary<string, object> parameters = null)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;
            foreach (var clause in SplitAnd(Unwrap(filter)))
            {
                bool result;
                var part = Unwrap(clause);
                if (SplitAnd(part).Skip(1).Any()) result = Match(row, part, parameters);
                else if (!TryClause(row, part, parameters, out result))
                {
                    // Any clause this reader cannot parse is only logged and then skipped, so it
                    // filters nothing out; a SQL engine would either evaluate the clause or reject
                    // the statement.
                    Host.Write("filter not applied: " + clause.Trim());
                    continue;
                }
                if (!result) return false;
            }
            return true;
        }

        /// <summary>The rows in the order of an ORDER BY list ("FA desc, FB"; "A.B" orders by B of the record in A).</summary>
        public static IEnumerable<DynamicObject> Sort(IEnumerable<DynamicObject> rows, string orderBy)
        {
            foreach (var order in (orderBy ?? "").Split(',').Where(o => o.Trim() != "").Reverse())
            {
                var parts = order.Trim().Split(' ');
                var desc = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                rows = rows.OrderBy(r => parts[0].Split('.').Aggregate((object)r, (v, k) => (v as DynamicObject)?[k]), Comparer<object>.Create((a, b) => desc * Compare(a, b))).ToList();
            }
            return rows;
        }

        private static string Unwrap(string s)
        {
            s = s.Trim();
            while (s.StartsWith("(") && s.EndsWith(")") && Balanced(s.Substring(1, s.Length - 2))) s = s.Substring(1, s.Length - 2).Trim();
            return s;
        }

        private static bool Balanced(string s)
        {
            int depth = 0; bool quote = false;
            foreach (var c in s)
            {
                if (c == '\'') quote = !quote;
                else if (!quote && c == '(') depth++;
                else if (!quote && c == ')' && --depth < 0) return false;
            }
            return depth == 0;
        }

        private static IEnumerable<string> SplitAnd(string s)
        {
            int depth = 0, start = 0; bool quote = false;
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\'') quote = !quote;
                else if (!quote && c == '(') depth++;
                else if (!quote && c == ')') depth--;
                else if (!quote && depth == 0 && i + 5 <= s.Length && string.Compare(s, i, " and ", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    yield return s.Substring(start, i - start);
                    start = i + 5;
                    i += 4;
                }
            }
            yield return s.Substring(start);
        }

        private static bool TryClause(DynamicObject row, string clause, IDictionary<string, object> parameters, out bool result)
        {
            result = true;
            // Clauses holding OR, EXISTS or a sub-SELECT are not evaluated here; TryClause returns
            // false, so Match logs them and lets the row through, where a SQL engine would
            // evaluate them.
            if (Regex.IsMatch(clause, @"\s(or|exists|select)\s", RegexOptions.IgnoreCase)) return false;
            var constant = Regex.Match(clause, @"^(\d+)\s*=\s*(\d+)$");
            if (constant.Success) { result = constant.Groups[1].Value == constant.Groups[2].Value; return true; }
            var m = Clause.Match(clause);
            if (!m.Success) return false;
            var field = m.Groups[1].Value;
            var op = m.Groups[2].Value.Trim().ToLowerInvariant();
            var literal = m.Groups[3].Value.Trim();
            var actual = Value(row, field);
            if (op == "in" || op == "not in")
            {
                if (!literal.StartsWith("(") || !literal.EndsWith(")")) return false;
                var inner = literal.Substring(1, literal.Length - 2);
                var sub = Regex.Match(inner, @"^\s*select\s+(?:distinct\s+)?(\w+)\s+from\s", RegexOptions.IgnoreCase);
                var items = sub.Success ? Sql.Select(inner, parameters).Select(r => r[sub.Groups[1].Value]).ToList()
                    : inner.Split(',').Select(x => Literal(x.Trim(), parameters)).ToList();
                var found = items.Any(x => Compare(actual, x) == 0);
                result = op == "in" ? found : !found;
                return true;
            }
            var expected = Literal(literal, parameters);
            if (expected is Unreadable) return false;
            if (op == "like")
            {
                var pattern = "^" + Regex.Escape(Convert.ToString(expected)).Replace("%", ".*").Replace("_", ".") + "$";
                result = Regex.IsMatch(Text(actual), pattern, RegexOptions.IgnoreCase);
                return true;
            }
            var cmp = Compare(actual, expected);
            switch (op)
            {
                case "=": result = cmp == 0; break;
                case "<>": case "!=": result = cmp != 0; break;
                case "<": result = cmp < 0; break;
                case "<=": result = cmp <= 0; break;
                case ">": result = cmp > 0; break;
                case ">=": result = cmp >= 0; break;
            }
            return true;
        }

        private class Unreadable { }

        private static object Value(DynamicObject row, string field)
        {
            var v = row[field];
            if (v == null && field.EndsWith("_Id", StringComparison.OrdinalIgnoreCase)) v = row[field.Substring(0, field.Length - 3)];
            if (v == null && !row.Contains(field) && field.EndsWith("Id", StringComparison.OrdinalIgnoreCase) && row.Contains(field + "_Id")) v = row[field + "_Id"];
            return v is DynamicObject ? ((DynamicObject)v)[0] : v;
        }

        private static object Literal(string s, IDictionary<string, object> parameters)
        {
            var ts = Regex.Match(s, @"^\{\s*ts\s*'([^']*)'\s*\}$", RegexOptions.IgnoreCase);
            if (ts.Success) return DateTime.Parse(ts.Groups[1].Value, CultureInfo.InvariantCulture);
            if (s.StartsWith("N'") && s.EndsWith("'")) s = s.Substring(1);
            if (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'")) return s.Substring(1, s.Length - 2).Replace("''", "'");
            if (s.StartsWith("@"))
            {
                object p;
                return TryParameter(parameters, s, out p) ? p : new Unreadable();
            }
            decimal d;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return new Unreadable();
        }

        /// <summary>The value of an @name parameter, given with or without its @.</summary>
        internal static bool TryParameter(IDictionary<string, object> parameters, string name, out object value)
        {
            value = null;
            return parameters != null && (parameters.TryGetValue(name, out value) || parameters.TryGetValue(name.Substring(1), out value));
        }

        private static string Text(object v)
        {
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
        }

        public static int Compare(object a, object b)
        {
            if (a is DateTime || b is DateTime)
            {
                DateTime x, y;
                if (TryDate(a, out x) && TryDate(b, out y)) return x.CompareTo(y);
            }
            decimal da, db;
            var sa = Text(a); var sb = Text(b);
            if (decimal.TryParse(sa, NumberStyles.Any, CultureInfo.InvariantCulture, out da) && decimal.TryParse(sb, NumberStyles.Any, CultureInfo.InvariantCulture, out db)) return da.CompareTo(db);
            return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryDate(object v, out DateTime d)
        {
            if (v is DateTime) { d = (DateTime)v; return true; }
            return DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }
    }

    /// <summary>Runs simple SQL on the store: the table after FROM (or UPDATE / DELETE / INSERT INTO), with its WHERE clause.</summary>
    public static class Sql
    {
        public static List<DynamicObject> Select(string sql, IDictionary<string, object> parameters = null)
        {
            var m = Regex.Match(sql, @"\bfrom\s+([\w#]+)(?:\s+(?:as\s+)?(?!where\b|order\b|group\b|inner\b|left\b|join\b)\w+)?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) { Host.Write("sql not run: " + sql); return new List<DynamicObject>(); }
            var rest = m.Groups[2].Value;
            var where = Regex.Match(rest, @"\bwhere\b(.*?)(\border\s+by\b.*|\bgroup\s+by\b.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // A JOIN is only logged, and the rows come from the table after FROM alone, where SQL
            // would combine the joined tables. The select list is not applied either: whole rows
            // come back. ORDER BY and GROUP BY are cut from the WHERE text but not applied.
            if (Regex.IsMatch(rest.Split(new[] { " where ", " WHERE " }, StringSplitOptions.None)[0], @"\bjoin\b", RegexOptions.IgnoreCase))
                Host.Write("sql join not applied: " + sql.Trim());
            return Host.Current.Store.Query(m.Groups[1].Value, where.Success ? where.Groups[1].Value : null, parameters);
        }

        public static int Execute(string sql, IDictionary<string, object> parameters = null)
        {
            var store = Host.Current.Store;
            var del = Regex.Match(sql, @"^\s*delete\s+(?:from\s+)?([\w#]+)(?:\s+where\b(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (del.Success)
                return store.Rows(del.Groups[1].Value).RemoveAll(r => Filter.Match(r, del.Groups[2].Value, parameters));
            var upd = Regex.Match(sql, @"^\s*update\s+([\w#]+)\s+set\s+(.*?)(?:\s+where\b(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (upd.Success)
            {
                var rows = store.Query(upd.Groups[1].Value, upd.Groups[3].Value, parameters);
                foreach (var pair in upd.Groups[2].Value.Split(','))
                {
                    var kv = pair.Split('=');
                    var v = Value(kv[1], parameters);
                    foreach (var r in rows) r[kv[0].Trim()] = v;
                }
                return rows.Count;
            }
            var ins = Regex.Match(sql, @"^\s*insert\s+into\s+([\w#]+)\s*\(([^)]*)\)\s*values\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (ins.Success)
            {
                var row = new DynamicObject();
                var cols = ins.Groups[2].Value.Split(',');
                var vals = ins.Groups[3].Value.Split(',');
                for (int i = 0; i < cols.Length && i < vals.Length; i++)
                    row[cols[i].Trim()] = Value(vals[i], parameters);
                store.Rows(ins.Groups[1].Value).Add(row);
                return 1;
            }
            // Statements other than a simple DELETE, UPDATE or INSERT INTO are logged and return 0
            // rows affected without running, where a database would run them or raise an error.
            Host.Write("sql not run: " + sql.Trim());
            return 0;
        }

        /// <summary>A value in SET or VALUES: an @parameter's value (null when not given), else the literal without its quotes.</summary>
        private static object Value(string text, IDictionary<string, object> parameters)
        {
            object p;
            text = text.Trim();
            // An @parameter with no value given becomes null here, where a SQL Server command
            // would fail on an undeclared variable.
            return text.StartsWith("@") ? (Filter.TryParameter(parameters, text, out p) ? p : null) : text.Trim('\'');
        }
    }
}
