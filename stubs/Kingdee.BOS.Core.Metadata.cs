// Stand-in for the host platform's metadata (not the real thing): forms, entities and fields built
// from the caller's description of the form.
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>Builds a form from its description: {caption, fields:[{key,type,entity,property}], entities:[{key,type}]}.</summary>
        public static FormMetadata Build(string formId, JObject desc)
        {
            var info = new BusinessInfo { FormId = formId };
            info.Entitys.Add(new HeadEntity { Key = (string)desc["headKey"] ?? "FBillHead", EntryName = "" });
            foreach (var e in (desc["entities"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var type = (string)e["type"] ?? "entry";
                Entity entity = type == "subhead" ? (Entity)new SubHeadEntity() : new EntryEntity();
                entity.Key = (string)e["key"];
                entity.EntryName = (string)e["property"] ?? entity.Key.Substring(1);
                info.Entitys.Add(entity);
            }
            foreach (var f in (desc["fields"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var field = Field.Create((string)f["type"]);
                field.Key = (string)f["key"];
                field.PropertyName = (string)f["property"] ?? (field.Key.StartsWith("F") ? field.Key.Substring(1) : field.Key);
                field.Name = new LocaleValue((string)f["name"] ?? field.Key);
                field.Entity = info.GetEntity((string)f["entity"]) ?? info.Entitys[0];
                if (field is BaseDataField) ((BaseDataField)field).LookUpObjectFormId = (string)f["lookup"];
                field.Entity.Fields.Add(field);
                info.Fields.Add(field);
            }
            var meta = new FormMetadata { Id = formId, BusinessInfo = info };
            meta._layout = new LayoutInfo(new FormAppearance { Caption = new LocaleValue((string)desc["caption"] ?? formId) });
            return meta;
        }
    }

    public class BusinessInfo
    {
        public string FormId { get; set; }
        public List<Entity> Entitys { get; private set; } = new List<Entity>();
        public List<Field> Fields { get; private set; } = new List<Field>();

        public Entity GetEntity(string key) => key == null ? null : this.Entitys.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));

        public Field GetField(string key) => key == null ? null : this.Fields.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));

        public List<Entity> Entrys => this.Entitys.Where(e => e is EntryEntity).ToList();

        /// <summary>The field of a key; a key the description leaves out is a header text field, or with a row on a form with one entry entity, a field of that entity.</summary>
        public Field GetOrAddField(string key, bool withRow)
        {
            var field = this.GetField(key);
            if (field != null) return field;
            field = new TextField { Key = key, PropertyName = key, Name = new LocaleValue(key) };
            var entries = this.Entrys;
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
    }

    public class LayoutInfo
    {
        private readonly FormAppearance _form;

        public LayoutInfo(FormAppearance form) { _form = form; }

        public FormAppearance GetFormAppearance() => _form;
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

    public class ListViewGroupItem
    {
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class FormAppearance
    {
        public LocaleValue Caption { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class Entity
    {
        public string Key { get; set; }
        public string EntryName { get; set; }
        public List<Field> Fields { get; private set; } = new List<Field>();
    }

    public class HeadEntity : Entity { }

    public class SubHeadEntity : Entity { }

    public class EntryEntity : Entity { }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public string Key { get; set; }
        public string PropertyName { get; set; }
        public string FieldName { get => this.Key; }
        public LocaleValue Name { get; set; }
        public Entity Entity { get; set; }
        public string EntityKey => this.Entity?.Key;

        /// <summary>A field of the type the description names (Text when none).</summary>
        public static Field Create(string type)
        {
            switch ((type ?? "Text").ToLowerInvariant())
            {
                case "basedata": return new BaseDataField();
                default: return new TextField();
            }
        }
    }

    public class TextField : Field { }

    public class BaseDataField : Field
    {
        public string LookUpObjectFormId { get; set; }
    }
}
