using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using HostStandIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Mobile.PlugIn;
using Newtonsoft.Json.Linq;

namespace Example
{
    /// <summary>Does the host's part: opens forms with their plug-ins and plays a user's steps.</summary>
    public class Runner
    {
        private int _printed;

        public Runner(JObject data = null)
        {
            // The web host: a request on localhost whose physical application path is a temporary folder.
            this.WebRoot = Path.Combine(Path.GetTempPath(), "formplugins-" + Guid.NewGuid().ToString("N").Substring(0, 8)) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(this.WebRoot, Kingdee.BOS.Core.KeyConst.TEMPFILEPATH));
            AppDomain.CurrentDomain.SetData(".appPath", this.WebRoot);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new WebRequest(this.WebRoot));
            this.Host = new Host();
            if (data != null) this.Host.Load(data);
            // Files already on the web host (e.g. those the client put in its temporary folder), by path under WebRoot.
            foreach (var file in (data?["files"] as JObject ?? new JObject()).Properties())
            {
                var path = Path.Combine(this.WebRoot, file.Name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, (string)file.Value);
            }
            // Plug-in classes live in the project's assembly.
            typeof(Kingdee.BOS.Mobile.FormPlugIns.CoreConsoleEdit).ToString();
        }

        public Host Host { get; private set; }

        public string WebRoot { get; private set; }

        public List<string> Log => this.Host.Log;

        /// <summary>Runs one step and returns the new lines of the log.</summary>
        public List<string> Step(string line)
        {
            Host.Current = this.Host;
            var m = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
            var verb = m.Groups[1].Value.ToLowerInvariant();
            var rest = m.Groups[2].Value.Trim();
            var top = this.Host.Top;
            if (verb == "in")
            {
                // "in FORMID STEP": the step goes to that open form (one shown in a container too).
                m = Regex.Match(rest, @"^(\S+)\s+(\S+)\s*(.*)$");
                top = this.Host.OpenForms.Concat(this.Host.Embedded).Last(v => string.Equals(v.OpenParameter.FormId, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                verb = m.Groups[2].Value.ToLowerInvariant();
                rest = m.Groups[3].Value.Trim();
            }
            switch (verb)
            {
                case "open":
                    {
                        var parts = Regex.Matches(rest, @"(\S+?=""[^""]*""|\S+)").Cast<Match>().Select(x => x.Value).ToList();
                        // "-" opens a form with no plug-in (e.g. as the parent a picker answers); a form described as a bill opens as a mobile bill.
                        var type = parts[1] == "-" ? null : Host.FindType(parts[1]);
                        JObject desc;
                        var bill = this.Host.Forms.TryGetValue(parts[0], out desc) && (bool?)desc["bill"] == true;
                        // A form described with "list": true opens as a list, also with no plug-in.
                        var list = type != null ? typeof(Kingdee.BOS.Core.List.PlugIn.AbstractListPlugIn).IsAssignableFrom(type) : (bool?)desc?["list"] == true;
                        FormShowParameter parameter = list ? new MobileListShowParameter()
                            : bill ? new MobileBillShowParameter() : (FormShowParameter)new MobileShowParameter();
                        parameter.FormId = parts[0];
                        foreach (var p in parts.Skip(2))
                        {
                            var i = p.IndexOf('=');
                            var value = p.Substring(i + 1).Trim('"');
                            // PKey=id opens the form on that record, for edit.
                            if (p.Substring(0, i) == "PKey") { parameter.PKey = value; parameter.Status = Kingdee.BOS.Core.Metadata.OperationStatus.EDIT; continue; }
                            // Status=ADDNEW (or EDIT, VIEW) is the form's status, not a custom parameter.
                            if (p.Substring(0, i) == "Status") { parameter.Status = (Kingdee.BOS.Core.Metadata.OperationStatus)Enum.Parse(typeof(Kingdee.BOS.Core.Metadata.OperationStatus), value); continue; }
                            parameter.CustomParams[p.Substring(0, i)] = value.StartsWith("{") ? Host.Typed(JToken.Parse(value)) : value;
                        }
                        this.Host.Log.Add("open " + parameter.FormId + " " + (type?.Name ?? "-"));
                        this.Host.Open(parameter, type, this.Host.Top);
                        break;
                    }
                case "set":
                    {
                        var parts = Regex.Match(rest, @"^(\S+)\s+(.*?)(?:\s+(\d+))?$");
                        top.UserEdit(parts.Groups[1].Value, Value(parts.Groups[2].Value), parts.Groups[3].Success ? int.Parse(parts.Groups[3].Value) : -1);
                        break;
                    }
                case "event":
                    {
                        var parts = Regex.Match(rest, @"^(\S+)\s*(.*)$");
                        var json = parts.Groups[2].Value.Trim();
                        top.Raise(parts.Groups[1].Value, json == "" ? new JObject() : JToken.Parse(json));
                        break;
                    }
                case "return":
                    this.Host.Answer(rest == "" ? JValue.CreateNull() : JToken.Parse(rest));
                    break;
                case "close":
                    top.Close();
                    break;
                case "show":
                    this.Host.Log.Add("data " + Host.ToJson(top.Model.DataObject));
                    break;
                default:
                    throw new ArgumentException("Unknown step: " + line);
            }
            var lines = this.Host.Log.Skip(_printed).ToList();
            _printed = this.Host.Log.Count;
            return lines;
        }

        /// <summary>A request on http://localhost/ whose application lies in the given folder.</summary>
        private class WebRequest : System.Web.Hosting.SimpleWorkerRequest
        {
            private readonly string _root;

            public WebRequest(string root) : base("/", root, "default.aspx", "", new StringWriter()) { _root = root; }

            public override string GetServerName() => "localhost";

            public override string MapPath(string path) => Path.Combine(_root, path.TrimStart('~', '/'));
        }

        private static object Value(string text)
        {
            try { return Store.FromJson(JToken.Parse(text)); }
            catch (Newtonsoft.Json.JsonReaderException) { return text; }
        }
    }
}
