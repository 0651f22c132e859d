// Stand-in for the host platform's metadata (not the real thing): forms, entities and fields built
// from the caller's description of the form.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Core.Metadata
{
    public class FormMetadata
    {
        public string Id { get; set; }
        public BusinessInfo BusinessInfo { get; set; }
        private LayoutInfo _layout;

        public LayoutInfo GetLayoutInfo() => _layout;

        public List<LayoutInfo> GetLayoutInfos() => new List<LayoutInfo> { _layout };

        /// <summary>Builds a form from its description: {caption, fields:[{key,type,entity,property}], entities:[{key,type}]}.</summary>
        public static FormMetadata Build(string formId, JObject desc)
        {
            var info = new BusinessInfo { FormId = formId, BillNoFieldKey = (string)desc["billNo"] ?? "FBillNo" };
            info.Entitys.Add(new HeadEntity { Key = (string)desc["headKey"] ?? "FBillHead", EntryName = "", TableName = (string)desc["table"], EntryPkFieldName = (string)desc["pk"], Name = new LocaleValue((string)desc["caption"] ?? formId) });
            var appearances = new List<EntityAppearance>();
            foreach (var e in (desc["entities"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var type = (string)e["type"] ?? "entry";
                // subhead, subentry, proxyentry (a mobile entry showing the bill's entry "source"), else entry.
                Entity entity = type == "subhead" ? new SubHeadEntity() : type == "subentry" ? new SubEntryEntity()
                    : type == "proxyentry" ? new Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntity { SourceEntityKey = (string)e["source"] } : (Entity)new EntryEntity();
                entity.Name = new LocaleValue((string)e["name"] ?? (string)e["key"]);
                entity.Key = (string)e["key"];
                entity.EntryName = (string)e["property"] ?? entity.Key.Substring(1);
                entity.TableName = (string)e["table"];
                entity.EntryPkFieldName = (string)e["pk"];
                entity.NewRows = (int?)e["rows"] ?? 0;
                info.Entitys.Add(entity);
                appearances.Add(e["source"] == null ? (entity is EntryEntity ? new EntryEntityAppearance { Key = entity.Key, Menu = BarDataManager.From(e["menu"]) } : new EntityAppearance { Key = entity.Key })
                    : new Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntityAppearance { Key = entity.Key, SourceEntryEntityAppearance = new EntityAppearance { Key = (string)e["source"] } });
            }
            // A proxy entry shows its source entry, of the bill behind the mobile form.
            foreach (var proxy in info.Entitys.OfType<Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntity>())
                proxy.SourceEntryEntity = info.GetEntity(proxy.SourceEntityKey) ?? new EntryEntity { Key = proxy.SourceEntityKey, EntryName = proxy.SourceEntityKey };
            foreach (var f in (desc["fields"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var field = Field.Create((string)f["type"]);
                field.Key = (string)f["key"];
                field.PropertyName = (string)f["property"] ?? (field.Key.StartsWith("F") ? field.Key.Substring(1) : field.Key);
                field.Name = new LocaleValue((string)f["name"] ?? field.Key);
                field.Entity = info.GetEntity((string)f["entity"]) ?? info.Entitys[0];
                field.MustInput = ((bool?)f["mustInput"] ?? (bool?)f["required"] ?? false) ? 1 : 0;
                if (field is BaseDataField)
                {
                    ((BaseDataField)field).LookUpObjectFormId = (string)f["lookup"];
                    ((BaseDataField)field).OrgFieldKey = (string)f["org"];
                }
                if (field is LotField) ((LotField)field).ControlFieldKey = (string)f["control"];
                if (field is ProxyField) ((ProxyField)field).SourceField = info.GetField((string)f["source"]);
                if (field is RelatedFlexGroupField)
                {
                    var flex = (RelatedFlexGroupField)field;
                    foreach (var a in (f["attributes"] as JArray ?? new JArray()).OfType<JObject>())
                        flex.Attributes.Add(new TextField { Key = (string)a["key"], PropertyName = (string)a["key"], Name = new LocaleValue((string)a["name"] ?? (string)a["key"]) });
                    flex.Items = f["items"] != null ? f["items"].Select(i => (string)i).ToList() : flex.Attributes.Select(a => a.Key).ToList();
                    flex.EditForm = (string)f["editForm"];
                }
                if (field is ComboField)
                {
                    var items = new DynamicObjectCollection();
                    foreach (var item in (f["items"] as JArray ?? new JArray()).OfType<JObject>())
                        items.Add(new DynamicObject { ["Value"] = (string)item["value"], ["Caption"] = new LocaleValue((string)item["caption"]) });
                    ((ComboField)field).EnumObject = new DynamicObject { ["Items"] = items };
                }
                field.Entity.Fields.Add(field);
                info.Fields.Add(field);
            }
            info.GetForm().StrategyType = "Share".Equals((string)desc["strategyType"]) ? BosStrategyType.Share : BosStrategyType.Assign;
            info.GetForm().Name = (string)desc["caption"] ?? formId;
            info.GetForm().PkFieldName = (string)desc["pkField"] ?? "FID";
            info.GetForm().ParameterObjectId = (string)desc["parameterObject"];
            info.MainOrgFieldKey = (string)desc["mainOrg"];
            var meta = new FormMetadata { Id = formId, BusinessInfo = info };
            meta._layout = new LayoutInfo(new FormAppearance { Caption = new LocaleValue((string)desc["caption"] ?? formId), Menu = BarDataManager.From(desc["menu"]) }, appearances);
            meta._layout.AddFieldAppearances(info, desc);
            ((Kingdee.BOS.Mobile.Metadata.FormElement.MobileBillForm)info.GetForm()).ListLayoutInfo = meta._layout;
            ListDescription.Read(meta, desc);
            // Sized appearances: [{key, width, height}], e.g. the form's "_Bill".
            foreach (var a in (desc["appearances"] as JArray ?? new JArray()).OfType<JObject>())
                meta._layout.Appearances.Add(new Appearance { Key = (string)a["key"], Width = (int?)a["width"] ?? 0, Height = (int?)a["height"] ?? 0 });
            return meta;
        }
    }

    public class BusinessInfo
    {
        public string FormId { get; set; }
        public List<Entity> Entitys { get; private set; } = new List<Entity>();
        public List<Field> Fields { get; private set; } = new List<Field>();

        public Entity GetEntity(string key) => key == null ? null : this.Entitys.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

        public List<Field> GetFieldList() => this.Fields;

        public Field GetField(string key) => key == null ? null : this.Fields.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>All entities, the header first.</summary>
        public List<Entity> Entrys => this.Entitys;

        /// <summary>The field of a key; a key the description leaves out is a header text field, or with a row on a form with one entry entity, a field of that entity.</summary>
        public Field GetOrAddField(string key, bool withRow)
        {
            var field = this.GetField(key);
            if (field != null) return field;
            field = new TextField { Key = key, PropertyName = key, Name = new LocaleValue(key) };
            var entries = this.Entitys.Where(e => e is EntryEntity).ToList();
            field.Entity = withRow && entries.Count == 1 ? entries[0] : this.Entitys[0];
            field.Entity.Fields.Add(field);
            this.Fields.Add(field);
            return field;
        }

        public Entity GetOrAddEntity(string key)
        {
            var entity = this.GetEntity(key);
            if (entity == null)
            {
                entity = new EntryEntity { Key = key, EntryName = key };
                this.Entitys.Add(entity);
            }
            return entity;
        }

        public DynamicObjectType GetDynamicObjectType()
        {
            var dt = new DynamicObjectType(this.FormId);
            foreach (var f in this.Entitys[0].Fields) dt.RegisterSimpleProperty(f.PropertyName, typeof(object));
            return dt;
        }

        public string BillNoFieldKey { get; set; }

        private Form _form;

        public Form GetForm() => _form ?? (_form = new Kingdee.BOS.Mobile.Metadata.FormElement.MobileBillForm { Id = this.FormId, Name = this.FormId });

        /// <summary>The bill number field (FBillNo unless the description's billNo names another); none when billNo is empty.</summary>
        public Field GetBillNoField() => string.IsNullOrEmpty(this.BillNoFieldKey) ? null : this.GetOrAddField(this.BillNoFieldKey, false);

        /// <summary>The same form narrowed to the given fields (all its entities stay).</summary>
        public BusinessInfo GetSubBusinessInfo(List<string> fieldKeys)
        {
            var sub = new BusinessInfo { FormId = this.FormId, BillNoFieldKey = this.BillNoFieldKey, _form = this.GetForm() };
            sub.Entitys.AddRange(this.Entitys);
            sub.Fields.AddRange(this.Fields.Where(f => fieldKeys.Any(k => string.Equals(k, f.Key, StringComparison.OrdinalIgnoreCase))));
            return sub;
        }

        /// <summary>The key of the main organisation field (the description's mainOrg).</summary>
        public string MainOrgFieldKey { get; set; }

        public OrgField MainOrgField => this.GetField(this.MainOrgFieldKey) as OrgField;

        /// <summary>Adds a field to the entity its EntityKey names (the head when none).</summary>
        public void Add(Field field)
        {
            field.Entity = this.GetEntity(field.EntityKey) ?? this.Entitys[0];
            field.Entity.Fields.Add(field);
            this.Fields.Add(field);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class LayoutInfo
    {
        private readonly FormAppearance _form;
        private readonly List<EntityAppearance> _entities;

        public LayoutInfo(FormAppearance form, List<EntityAppearance> entities = null)
        {
            _form = form;
            _entities = entities ?? new List<EntityAppearance>();
            this.Appearances.AddRange(_entities);
        }

        public LayoutInfo() : this(new FormAppearance()) { }

        public FormAppearance GetFormAppearance() => _form;

        public EntityAppearance GetEntityAppearance(string key) => _entities.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>The layout of the controls the description names.</summary>
        public Dictionary<string, Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance> Controls { get; } = new Dictionary<string, Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsKey(string key) => this.GetFieldAppearance(key) != null;

        public List<Appearance> Appearances { get; private set; } = new List<Appearance>();

        public void Add(ControlAppearance appearance) => this.Appearances.Add(appearance);

        /// <summary>A control's appearance (the description's layout), else an entity's, a field's or a sized one.</summary>
        public Appearance GetAppearance(string key) => key != null && this.Controls.TryGetValue(key, out var c) ? c : this.Appearances.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));

        public FieldAppearance GetFieldAppearance(string key) => this.Appearances.OfType<FieldAppearance>().FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));

        public List<FieldAppearance> GetFieldAppearances() => this.Appearances.OfType<FieldAppearance>().ToList();

        /// <summary>A field's appearance of the kind its description names ("appearance"), in tab order; a proxy entry's own layout lists its proxy fields.</summary>
        internal void AddFieldAppearances(BusinessInfo info, JObject desc)
        {
            foreach (var f in (desc["fields"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var field = info.GetField((string)f["key"]);
                var app = field is ProxyField ? new Kingdee.BOS.Mobile.Metadata.FieldElement.MobileProxyFieldAppearance { SourceFieldAppearance = this.GetFieldAppearance(((ProxyField)field).SourceField?.Key) }
                    : FieldAppearance.Create((string)f["appearance"]) ?? FieldAppearance.For(field);
                app.Key = field.Key;
                app.Field = field;
                app.Caption = field.Name;
                app.EntityKey = field.EntityKey;
                app.Tabindex = this.GetFieldAppearances().Count + 1;
                this.Add(app);
                (this.GetEntityAppearance(field.EntityKey) as Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntityAppearance)?.Layoutinfo.Add(app);
            }
        }
    }

    public class Appearance
    {
        public string Key { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class OQLFilter : List<OQLFilterHeadEntityItem>
    {
        public static OQLFilter CreateHeadEntityFilter(string filter)
        {
            var f = new OQLFilter();
            f.Add(new OQLFilterHeadEntityItem { FilterString = filter });
            return f;
        }

        public string FilterString => string.Join(" AND ", this.Where(i => !string.IsNullOrWhiteSpace(i.FilterString)).Select(i => "(" + i.FilterString + ")"));
    }

    public class OQLFilterHeadEntityItem
    {
        public string FilterString { get; set; }
        public string EntityKey { get; set; }
    }

    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }
        public List<SelectorItemInfo> SelectItems { get; set; } = new List<SelectorItemInfo>();
        public string FilterClauseWihtKey { get; set; }
        public string OrderByClauseWihtKey { get; set; }
    }

    public class SelectorItemInfo
    {
        public SelectorItemInfo(string key) { this.Key = key; }

        public string Key { get; set; }

        public static List<SelectorItemInfo> CreateItems(string keys) => keys.Split(',').Select(k => new SelectorItemInfo(k.Trim())).ToList();
    }

    /// <summary>How a base data form is shared among organisations (the description's strategyType).</summary>
    public enum BosStrategyType
    {
        Assign,
        Share,
    }

    public enum OperationStatus
    {
        ADDNEW,
        EDIT,
        VIEW,
    }

    /// <summary>A format the client applies to a control (of a list row).</summary>
    public class FormatCondition { }

    public class ListViewGroupItem
    {
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
    }

    /// <summary>An item of a combo field, kept in a data object.</summary>
    public class EnumItem
    {
        public static readonly DynamicObjectType EnumItemType = new DynamicObjectType("EnumItem");

        public EnumItem() : this(new DynamicObject(EnumItemType)) { }

        public EnumItem(DynamicObject dataEntity) { this.DataEntity = dataEntity; }

        public DynamicObject DataEntity { get; private set; }
        public string EnumId { get => (string)this.DataEntity["EnumId"]; set => this.DataEntity["EnumId"] = value; }
        public string Value { get => (string)this.DataEntity["Value"]; set => this.DataEntity["Value"] = value; }
        public LocaleValue Caption { get => (LocaleValue)this.DataEntity["Caption"]; set => this.DataEntity["Caption"] = value; }
        public int Seq { get => Convert.ToInt32(this.DataEntity["Seq"]); set => this.DataEntity["Seq"] = value; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormAppearance
    {
        public LocaleValue Caption { get; set; }
        public Kingdee.BOS.Core.Metadata.BarElement.BarDataManager Menu { get; set; }
    }

    public class Form
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsBaseDataTypeControl { get; set; }
        public DynamicProperty MasterIdDynamicProperty { get; set; }
        public string CreateOrgFieldKey { get; set; }
        public string UseOrgFieldKey { get; set; }
        public AttachmentMenuControlInfo AttachmentMenuControlInfo { get; set; }
        public BosStrategyType StrategyType { get; set; }
        public string PkFieldName { get; set; }
        public string NumberFieldKey { get; set; }
        public string NameFieldKey { get; set; }
        public List<FormGroup> FormGroups { get; set; } = new List<FormGroup>();
        public string SubsysId { get; set; }
        public int SupportPermissionControl { get; set; }
        public string ParameterObjectId { get; set; }
    }

    /// <summary>Attachment menus locked by the value of a bill's status field.</summary>
    public class AttachmentMenuControlInfo
    {
        public string ControlField { get; set; }
        public List<AttachmentControlStatusItem> ControlStatusItems { get; set; } = new List<AttachmentControlStatusItem>();
    }

    public class AttachmentControlStatusItem
    {
        public string StatusValue { get; set; }
        public List<LockedListMenuItem> LockedListMenuItem { get; set; }
    }

    public class LockedListMenuItem
    {
        public string MenuKey { get; set; }
        public bool IsLocked { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class Entity
    {
        public string Key { get; set; }
        public string EntryName { get; set; }
        public List<Field> Fields { get; private set; } = new List<Field>();
        public LocaleValue Name { get; set; }
        public string TableName { get; set; }
        public string EntryPkFieldName { get; set; }
        public virtual EntityType EntityType => EntityType.Entity;

        private DynamicObjectType _dynamicObjectType;

        public DynamicObjectType DynamicObjectType => _dynamicObjectType ?? (_dynamicObjectType = new DynamicObjectType(this.EntryName ?? this.Key));

        /// <summary>How many empty rows a new data object gets (an entry entity's "rows" in the description).</summary>
        public int NewRows { get; set; }

        public DynamicProperty DynamicProperty => new DynamicProperty(this.EntryName, typeof(DynamicObjectCollection));
    }

    public class HeadEntity : Entity { }

    public class SubHeadEntity : Entity { }

    public class EntryEntity : Entity
    {
        public override EntityType EntityType => EntityType.EntityType_Entry;
    }

    public class SubEntryEntity : EntryEntity
    {
        public override EntityType EntityType => EntityType.EntityType_SubEntry;
    }

    public enum EntityType
    {
        Entity,
        EntityType_Entry,
        EntityType_SubEntry,
        EntityText,
    }

    public class EntityAppearance : Kingdee.BOS.Core.Metadata.ControlElement.ControlAppearance { }

    public class EntryEntityAppearance : EntityAppearance
    {
        public Kingdee.BOS.Core.Metadata.BarElement.BarDataManager Menu { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public string Key { get; set; }
        public string PropertyName { get; set; }
        private string _fieldName;

        /// <summary>The field's column: its key unless set.</summary>
        public string FieldName { get => _fieldName ?? this.Key; set => _fieldName = value; }
        public LocaleValue Name { get; set; }
        public Entity Entity { get; set; }
        public string EntityKey { get => _entityKey ?? this.Entity?.Key; set => _entityKey = value; }
        private string _entityKey;
        public int FieldType { get; set; } = (int)Kingdee.BOS.Common.Entity.FieldType.Text;
        public int FireUpdateEvent { get; set; }
        public List<object> UpdateActions { get; private set; } = new List<object>();
        public List<Field> ChildrenFields { get; private set; } = new List<Field>();
        /// <summary>1 when the description says the field must be filled before a save.</summary>
        public int MustInput { get; set; }

        public bool IsMustInput() => this.MustInput != 0;

        public DynamicProperty DynamicProperty => new DynamicProperty(this.PropertyName, typeof(object));
        /// <summary>The value a new entry row starts with (the description's "default").</summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// This stub always returns true and ignores ctx. The platform's answer depends on the
        /// edition the context runs under.
        /// </summary>
        public bool IsVisible4StandardEdition(Context ctx) => true;

        public string DefValue { get; set; }

        /// <summary>The group of compare types a filter offers on the field: "number", "enum" or "text".</summary>
        public string ConditionType => this is DecimalField || this is DateTimeField || this is TimeField ? "number" : this is ComboField || this is CheckBoxField ? "enum" : "text";

        /// <summary>A field of the type the description names (Text when none).</summary>
        public static Field Create(string type)
        {
            switch ((type ?? "Text").ToLowerInvariant())
            {
                case "basedata": return new BaseDataField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.BaseData };
                case "org": return new OrgField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.BaseData };
                case "lot": return new LotField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.BaseData };
                case "mulbasedata": return new MulBaseDataField();
                case "decimal": return new DecimalField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.Decimal };
                case "integer": return new IntegerField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.Integer };
                case "datetime": return new DateTimeField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.DateTime };
                case "date": return new DateField();
                case "time": return new TimeField();
                case "checkbox": return new CheckBoxField();
                case "assistant": return new AssistantField();
                case "image": return new ImageField { FieldType = (int)Kingdee.BOS.Common.Entity.FieldType.Other };
                case "proxy": return new Kingdee.BOS.Mobile.Metadata.FieldElement.MobileProxyField();
                case "attachmentcount": return new AttachmentCountField();
                case "combo": return new ComboField();
                case "flex": return new RelatedFlexGroupField();
                case "createdate": return new CreateDateField();
                case "group": return new GroupField();
                case "billstatus": return new BillStatusField();
                default: return new TextField();
            }
        }
    }

    public class TextField : Field { }

    /// <summary>A bill's count of attachments, a column of its table.</summary>
    public class AttachmentCountField : Field { }

    public class BaseDataField : Field
    {
        public string LookUpObjectFormId { get; set; }

        /// <summary>The property holding the referenced record's id.</summary>
        public DynamicProperty RefIDDynamicProperty => new DynamicProperty(this.PropertyName + "_Id", typeof(object));
        public LookUpObject LookUpObject
        {
            get => this.LookUpObjectFormId == null ? null : new LookUpObject { FormId = this.LookUpObjectFormId, StrategyType = HostStandIn.Host.Current.GetMetadata(this.LookUpObjectFormId).BusinessInfo.GetForm().StrategyType };
            set => this.LookUpObjectFormId = value?.FormId;
        }

        /// <summary>Whether base data of that strategy is kept per organisation (assigned, not shared).</summary>
        public static bool CheckOrgSeprStrategyType(BosStrategyType strategyType) => strategyType != BosStrategyType.Share;

        /// <summary>The number of the looked-up record: its Number property.</summary>
        public NumberProperty NumberProperty { get; } = new NumberProperty { PropertyName = "Number" };
        public string OrgFieldKey { get; set; }
        public string Filter { get; set; } = "";
        public string ParentFormId { get; set; }
        public List<object> AdvancedFilters { get; private set; } = new List<object>();
        public BaseDataFieldController Controller => new BaseDataFieldController();
    }

    /// <summary>Builds a lookup's core filter: here the field's own filter.</summary>
    public partial class BaseDataFieldController
    {
        public string BuildCoreFilter(Kingdee.BOS.Core.BasedataController.Args.BuildCoreFilterArgs args) => args.Field.Filter ?? "";
    }

    public class OrgField : BaseDataField { }

    public class MulBaseDataField : BaseDataField { }

    public class MulAssistantField : Field { }

    public class LotField : BaseDataField
    {
        public enum Enum_InputModel
        {
            Auto,
            Manual,
        }

        public string ControlFieldKey { get; set; }
        public Enum_InputModel InputModel { get; set; }
    }

    public class DecimalField : Field { }

    public class IntegerField : DecimalField { }

    public class DateTimeField : Field { }

    public class ImageField : Field { }

    public class BusinessFlowField : Field { }

    public class MultiLangTextField : TextField { }

    public class BasePropertyField : Field { }

    /// <summary>A field that shows another field (its SourceField).</summary>
    public class ProxyField : Field
    {
        public Field SourceField { get; set; }
    }

    public class CreateDateField : Field { }

    /// <summary>A combo field; EnumObject["Items"] holds its items (Value, Caption).</summary>
    public class ComboField : Field
    {
        public DynamicObject EnumObject { get; set; }

        /// <summary>The caption of the item with that value, or empty.</summary>
        public string GetEnumItemName(object value)
            => Convert.ToString((this.EnumObject?["Items"] as DynamicObjectCollection)?.FirstOrDefault(i => Convert.ToString(i["Value"]) == Convert.ToString(value))?["Caption"]);
    }
}

namespace Kingdee.BOS.Core.Metadata.BarElement
{
    /// <summary>A menu: its bar items by key.</summary>
    public class BarDataManager
    {
        public List<BarItem> BarItems { get; private set; } = new List<BarItem>();

        internal static BarDataManager From(JToken keys)
        {
            var menu = new BarDataManager();
            foreach (var key in keys as JArray ?? new JArray()) menu.BarItems.Add(new BarItem { Key = (string)key });
            return menu;
        }
    }

    public class BarItem
    {
        public string Key { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class ToolBarCtrlAppearance : ControlAppearance
    {
        public Kingdee.BOS.Core.Metadata.BarElement.BarDataManager Menu { get; set; }
    }

    public class FieldAppearance : ControlAppearance
    {
        public Field Field { get; set; }
        public LocaleValue LabelWidth { get; set; }
        public int Visible { get; set; } = -1;
        public string VisibleExt { get; set; }
        public int Locked { get; set; }
        public string LockedExt { get; set; }
        public int Tabindex { get; set; }
        public LocaleValue EmptyText { get; set; }
        public new string BackColor { get; set; }
        public int Style { get; set; }

        /// <summary>The editor a filter shows for the field.</summary>
        public object CreateFilterEditorControl() => new Kingdee.BOS.JSON.JSONObject { ["key"] = this.Key, ["type"] = this.GetType().Name };

        /// <summary>The appearance of a field's type (plain for the other types).</summary>
        public static FieldAppearance For(Field field)
            => field is EditBaseDataField ? new EditBaseDataFieldAppearance() : field is AssistantField ? new AssistantFieldAppearance()
                : field is BaseDataField ? new BaseDataFieldAppearance() : field is ComboField ? new ComboFieldAppearance()
                : field is DateField ? new DateFieldAppearance() : field is DateTimeField ? new DateTimeFieldAppearance() : field is TimeField ? new TimeFieldAppearance()
                : field is DecimalField ? new DecimalFieldAppearance() : field is TextField ? new TextFieldAppearance() : new FieldAppearance();

        /// <summary>An appearance of the kind a description names: textarea, largetext, richtext, file, attachment, picture (plain when none).</summary>
        public static FieldAppearance Create(string kind)
        {
            switch (kind)
            {
                case "textarea": return new TextAreaFieldAppearance();
                case "largetext": return new LargeTextFieldAppearance();
                case "richtext": return new LargeRichTextFieldAppearance();
                case "file": return new FileUpdateFieldAppearance();
                case "attachment": return new AttachmentFieldAppearance();
                case "picture": return new PictureFieldAppearance();
                default: return null;
            }
        }
    }

    public class TextAreaFieldAppearance : FieldAppearance { }

    public class LargeTextFieldAppearance : FieldAppearance { }

    public class LargeRichTextFieldAppearance : FieldAppearance { }

    public class FileUpdateFieldAppearance : FieldAppearance { }

    public class AttachmentFieldAppearance : FieldAppearance { }

    public class PictureFieldAppearance : FieldAppearance { }
}

namespace Kingdee.BOS.Core.BasedataController.Args
{
    public class BuildCoreFilterArgs
    {
        public BuildCoreFilterArgs(Kingdee.BOS.Core.DynamicForm.IDynamicFormModel model, BaseDataField field, DynamicObject row)
        {
            this.Model = model;
            this.Field = field;
            this.Row = row;
        }

        public Kingdee.BOS.Core.DynamicForm.IDynamicFormModel Model { get; private set; }
        public BaseDataField Field { get; private set; }
        public DynamicObject Row { get; private set; }
    }
}
