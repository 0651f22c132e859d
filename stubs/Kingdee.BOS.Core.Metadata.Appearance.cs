// Stand-in for the host platform's metadata (not the real thing): field appearances (the layout of a
// described field), labels and panels, the field types beyond the plain ones, and the mobile bill form.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class TextFieldAppearance : FieldAppearance { }

    public class DateTimeFieldAppearance : FieldAppearance { }

    public class DateFieldAppearance : DateTimeFieldAppearance
    {
        public string Mask { get; set; }
        public string DisplayFormatString { get; set; }
    }

    public class TimeFieldAppearance : FieldAppearance { }

    public class DecimalFieldAppearance : FieldAppearance { }

    public class CombinedFieldAppearance : FieldAppearance { }

    public class ComboFieldAppearance : FieldAppearance
    {
        public int ComboStyle { get; set; }
    }

    public class BaseDataFieldAppearance : FieldAppearance { }

    /// <summary>A base data input the user may also type text into.</summary>
    public class EditBaseDataFieldAppearance : BaseDataFieldAppearance { }

    public class AssistantFieldAppearance : BaseDataFieldAppearance { }

    public class LabelAppearance : ControlAppearance
    {
        public LabelAppearance(string key) { this.Key = key; }

        public new string BackColor { get; set; }
    }

    public class FlowLayoutPanelAppearance : ControlAppearance
    {
        public FlowLayoutPanelAppearance(string key) { this.Key = key; }

        public new string BackColor { get; set; }
        public int FlowDirection { get; set; }
        public string CSSStyle { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DateField : TextField
    {
        public bool IsConvertDate { get; set; }
    }

    public class TimeField : Field { }

    public class CheckBoxField : Field { }

    public class ImageFileServerField : TextField { }

    public class AttachmentField : TextField { }

    public class AssistantField : BaseDataField { }

    /// <summary>A bill type: its items are the BOS_BillType rows (Id, Name).</summary>
    public class BillTypeField : BaseDataField
    {
        public List<EnumItem> BuildEnumList(bool all)
            => HostStandIn.Host.Current.Store.Rows("BOS_BillType").Select((r, i) => new EnumItem
            { EnumId = Convert.ToString(r[0]), Value = Convert.ToString(r[0]), Seq = i + 1, Caption = new LocaleValue(Convert.ToString(r["Name"])) }).ToList();
    }

    /// <summary>A base data field whose typed text the form keeps beside the record (property "_Text").</summary>
    public class EditBaseDataField : BaseDataField
    {
        public DynamicProperty TextDynamicProperty => new DynamicProperty(this.PropertyName + "_Text", typeof(string));
        public NumberProperty NameProperty { get; } = new NumberProperty { PropertyName = "Name" };
    }

    public class BillStatusItem
    {
        public string Id { get; set; }
        public string StatusValue { get; set; }
        public int LevelId { get; set; }
        public LocaleValue StatusName { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>The items of a combo: each item's data object is in ["Items"], as the combo field reads it.</summary>
    public class EnumObject : DynamicObject
    {
        public EnumObject()
        {
            this["Items"] = new DynamicObjectCollection();
            this.Items = new EnumItems(this);
        }

        public Collection<EnumItem> Items { get; private set; }

        private class EnumItems : Collection<EnumItem>
        {
            private readonly EnumObject _owner;

            public EnumItems(EnumObject owner) { _owner = owner; }

            protected override void InsertItem(int index, EnumItem item)
            {
                base.InsertItem(index, item);
                ((DynamicObjectCollection)_owner["Items"]).Insert(index, item.DataEntity);
            }
        }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity
{
    /// <summary>A query field of a mobile list: the key of a bill field.</summary>
    public class MSrcField
    {
        public string SrcKey { get; set; }
    }
}

namespace Kingdee.BOS.Mobile.Metadata.FormElement
{
    /// <summary>A mobile bill's form: its list layout is the layout of the form's description.</summary>
    public class MobileBillForm : Kingdee.BOS.Core.Metadata.FormElement.Form
    {
        public Kingdee.BOS.Core.Metadata.LayoutInfo ListLayoutInfo { get; set; }
    }
}

namespace Kingdee.BOS.Mobile
{
    /// <summary>A panel the plug-in adds controls to.</summary>
    public class Container : Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.Control
    {
        public void AddControls(Kingdee.BOS.Core.Metadata.LayoutInfo layout) => this.Write("addcontrols", layout.GetFieldAppearances().Select(a => a.Key));
    }
}
