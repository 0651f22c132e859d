// Stand-in for the host platform's mobile layer (not the real thing): mobile plug-in bases, views,
// show parameters, controls and their event arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Mobile.PlugIn.Args;
using HostStandIn;

namespace Kingdee.BOS.Mobile
{
    public class MobileShowParameter : DynamicFormShowParameter { }

    public class MobileListShowParameter : Kingdee.BOS.Core.List.ListShowParameter { }
}

namespace Kingdee.BOS.Mobile.PlugIn
{
    public interface IMobileView : IDynamicFormView
    {
        void ShowWorkflowRouterPath(string procInstId, string title);
        void LocateMobileClient(string type, bool withAddress);
        void CodeScan();
        void ShowSelectPicWindow(string key, string mode);
    }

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

    public class MobileListView : FormView { }
}

namespace Kingdee.BOS.Mobile.Bill
{
    public class MobileBillView : FormView { }
}

namespace Kingdee.BOS.Mobile.PlugIn.Args
{
    public class LabelClickEventArgs : EventArgs
    {
        public string Key { get; set; }
    }

    public class MobileClientLocatedEventArgs : EventArgs
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.PlugIn.ControlModel
{
    public class MobileListViewControl : Control
    {
        public void SetSelectRows(int[] rows) => this.Write("selectrows", rows);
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
    public abstract class AbstractListPlugIn : AbstractDynamicFormPlugIn { }
}
