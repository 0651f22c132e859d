// Stand-in for the host platform's flex attributes (not the real thing): flex fields of a form
// description, their layout, the pop-up the host opens on them, and the ORM helpers the flex code
// walks data with.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using HostStandIn;

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    /// <summary>A flex field's appearance: the layout of its attributes.</summary>
    public class RelatedFlexGroupFieldAppearance : FieldAppearance
    {
        public LayoutInfo RelateFlexLayoutInfo { get; set; } = new LayoutInfo();
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>
    /// A flex (attribute group) field. Its description lists the attributes its layout holds
    /// ("attributes": [{key, name}]), the attributes of the row's group ("items": [key], all when
    /// left out) and the pop-up form that edits them ("editForm").
    /// </summary>
    public class RelatedFlexGroupField : BaseDataField
    {
        public string RelatedBaseDataFlexGroupField { get; set; }
        public DynamicObjectType RefFormDynamicObjectType { get; set; } = new DynamicObjectType("BD_FLEXVALUES");
        public List<Field> Attributes { get; private set; } = new List<Field>();
        public List<string> Items { get; set; }
        public string EditForm { get; set; }

        /// <summary>The appearance the pop-up receives: a fresh layout of the attributes.</summary>
        public RelatedFlexGroupFieldAppearance CreateAppearance()
        {
            var app = new RelatedFlexGroupFieldAppearance { Key = this.Key, Field = this };
            foreach (var attr in this.Attributes)
                app.RelateFlexLayoutInfo.Add(new FieldAppearance { Key = attr.Key, Field = new TextField { Key = attr.Key, PropertyName = attr.PropertyName, Name = attr.Name }, LabelWidth = new LocaleValue(), Width = new LocaleValue(), Height = new LocaleValue() });
            return app;
        }
    }

}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    /// <summary>The in-use flex items of a group: FlexItem rows (GroupId, FFlexNumber, FValueType, FCustomDataType).</summary>
    public partial class BaseDataFieldController
    {
        public List<DynamicObject> GetInUseFlexItemInfo(Context ctx, BusinessInfo info, RelatedFlexGroupField field, DynamicObject flexGroup, string filter, out int totalCount, out int pageIndex)
        {
            var items = Host.Current.Store.Rows("FlexItem").Where(r => flexGroup != null && Store.Same(r["GroupId"], flexGroup[0])).ToList();
            totalCount = items.Count;
            pageIndex = 0;
            return items;
        }
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    /// <summary>Marks the property holding the id of a flex value, with the flex field and the property it refers to.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class RelatedFlexGroupAttribute : Attribute
    {
        public string ReferenceField { get; set; }
        public string ReferenceTo { get; set; }
    }
}

namespace Kingdee.BOS.Orm
{
    public class DataEntityWalkerEventArgs : EventArgs
    {
        public IDataEntityType DataEntityType { get; set; }
        public List<object> DataEntities { get; set; }
    }

    public static class OrmUtils
    {
        /// <summary>Calls back with the data objects of the type, then with the rows of each entry collection.</summary>
        public static void DataEntityWalker(DynamicObject[] dataEntities, DynamicObjectType type, Action<DataEntityWalkerEventArgs> callback, bool onlyDbProperty)
        {
            callback(new DataEntityWalkerEventArgs { DataEntityType = type, DataEntities = dataEntities.Cast<object>().ToList() });
            foreach (var p in type.Properties.OfType<DynamicCollectionProperty>())
                callback(new DataEntityWalkerEventArgs { DataEntityType = p.ItemType, DataEntities = dataEntities.SelectMany(d => (DynamicObjectCollection)d[p.Name]).Cast<object>().ToList() });
        }

        public static IEnumerable<DynamicProperty> GetSimpleProperties(DynamicPropertyCollection properties, bool onlyDbProperty)
            => properties.Where(p => !(p is DynamicCollectionProperty) && p.ComplexPropertyType == null);

        /// <summary>A copy of the object's values (without its primary key when asked).</summary>
        public static object Clone(DynamicObject obj, bool onlyDbProperty, bool clearPrimaryKey)
        {
            var copy = new DynamicObject(obj.DynamicObjectType);
            foreach (var key in obj.Keys.ToList()) copy[key] = obj[key];
            if (clearPrimaryKey) copy[0] = null;
            return copy;
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class FlexServiceHelper
    {
        /// <summary>The id of a stored flex value with the same attribute values, or 0 when there is none.</summary>
        public static long GetFlexDataId(Context ctx, DynamicObject flexObj, string formId)
        {
            var keys = flexObj.Keys.Where(k => !string.Equals(k, flexObj.DynamicObjectType.PrimaryKeyName, StringComparison.OrdinalIgnoreCase)).ToList();
            var found = Host.Current.Store.Rows(formId).FirstOrDefault(r => keys.All(k => Equals(Convert.ToString(r[k]), Convert.ToString(flexObj[k]))));
            return found == null ? 0 : Convert.ToInt64(found[0]);
        }
    }
}
