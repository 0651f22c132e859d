// Stand-in for the host platform's push, printing and HTML parts (not the real thing): push calls
// go into the log for the push server; print content is built into plain elements for the printer.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.Printer.Entities;
using Kingdee.BOS.Orm.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Mobile.Push
{
    public class PushMessage
    {
        public int AppId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Payload { get; set; }
        public string[] UserNames { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.ServiceHelper
{
    public static class PushNotificationServiceHelper
    {
        /// <summary>Hands the messages to the push server: the call goes into the log.</summary>
        public static void Send(Context ctx, Kingdee.BOS.Mobile.Push.PushMessage[] messages) => Host.Write("push " + Host.ToJson(messages));

        /// <summary>Registers the enterprise with the push server; its answer, the secret, comes from the PushRegistration row (Secret) and is written into the object.</summary>
        public static void RegisterEnterPrice(Context ctx, DynamicObject enterprise)
        {
            Host.Write("push register " + Host.ToJson(enterprise));
            var answer = Host.Current.Store.Rows("PushRegistration").FirstOrDefault();
            if (answer != null) enterprise["FSecret"] = answer["Secret"];
        }
    }
}

namespace Kingdee.BOS.Mobile.Printer.Entities
{
    /// <summary>What the printer prints: header, body elements and footer.</summary>
    public class PrintEntity
    {
        public string TemplateId { get; set; }
        public List<PrintElement> Header { get; private set; } = new List<PrintElement>();
        public List<PrintElement> ElementCollection { get; private set; } = new List<PrintElement>();
        public List<PrintElement> Footer { get; private set; } = new List<PrintElement>();
    }

    public class PrintElement
    {
        public string Type { get; set; }
        public PrintFormat Format { get; set; } = new PrintFormat();
    }

    public class PrintFormat
    {
        public bool AntiWhite { get; set; }
        public bool DoubleWidth { get; set; }
    }

    public class PrintStringEelement : PrintElement
    {
        public string Content { get; set; }
    }

    public class PrintColumnsElement : PrintElement
    {
        public string[] Columns { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Printer.Common
{
    /// <summary>Builds print content for a print template (form id).</summary>
    public class PrintHelper
    {
        private string _templateId;

        public static PrintHelper CreateHelper(Context ctx, string templateId) => new PrintHelper { _templateId = templateId };

        public PrintEntity CreateEntity() => new PrintEntity { TemplateId = _templateId };

        public PrintStringEelement GetFormatString(string text) => new PrintStringEelement { Type = "text", Content = text };

        public PrintStringEelement GetFormat1DBarcode(string code) => new PrintStringEelement { Type = "barcode1d", Content = code };

        public PrintStringEelement GetFormat2DBarcode(string code) => new PrintStringEelement { Type = "barcode2d", Content = code };

        public PrintStringEelement GetFormatPicture(string path) => new PrintStringEelement { Type = "picture", Content = path };

        public PrintColumnsElement GetFormatCollumns(string[] columns) => new PrintColumnsElement { Type = "columns", Columns = columns };
    }
}

namespace Kingdee.BOS.Mobile.DataEnties
{
    /// <summary>The content of an HTML view: template, CSS classes and data.</summary>
    public class HtmlCode
    {
        public string Html { get; set; }
        public Dictionary<string, string> CssDict { get; set; }
        public string Data { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    public class HtmlView : Control
    {
        public void Html(Kingdee.BOS.Mobile.DataEnties.HtmlCode code) => this.Write("html", code);
    }
}

namespace Kingdee.BOS.Mobile
{
    /// <summary>A pop-up layer on the mobile page.</summary>
    public class MobileShowLayerParameter : MobileShowParameter
    {
        public LayerTpye LayerType { get; set; }
        public string LayerContent { get; set; }
        public string LayerStyle { get; set; }
        public int HOffset { get; set; }
        public int VOffset { get; set; }
    }

    public enum LayerTpye
    {
        Form,
        Html,
    }
}
