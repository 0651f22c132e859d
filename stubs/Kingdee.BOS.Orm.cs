// Stand-in for the host platform's ORM data entities (not the real thing): a plain property bag.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm
{
    public class OperateOption { }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>A property bag: names ignore case, FName and Name reach the same value, [0] is the primary key.</summary>
    public class DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DynamicObject() : this(null) { }

        public DynamicObject(DynamicObjectType dt)
        {
            this.DynamicObjectType = dt ?? new DynamicObjectType("DynamicObject");
            foreach (var p in this.DynamicObjectType.Properties)
            {
                if (p is DynamicCollectionProperty)
                    _values[p.Name] = new DynamicObjectCollection(((DynamicCollectionProperty)p).ItemType, this);
            }
        }

        public DynamicObjectType DynamicObjectType { get; private set; }

        public DynamicObject Parent { get; set; }

        public IEnumerable<string> Keys => _values.Keys;

        internal string ResolveKey(string name)
        {
            if (name == null) return null;
            if (_values.ContainsKey(name)) return name;
            if (name.Length > 1 && (name[0] == 'F' || name[0] == 'f') && _values.ContainsKey(name.Substring(1))) return name.Substring(1);
            if (_values.ContainsKey("F" + name)) return "F" + name;
            return null;
        }

        public bool Contains(string name) => ResolveKey(name) != null;

        public object this[string name]
        {
            get
            {
                var key = ResolveKey(name);
                return key == null ? null : _values[key];
            }
            set
            {
                var key = ResolveKey(name) ?? name;
                _values[key] = value;
                this.DataEntityState.DataEntityDirty = true;
                // A row's type holds the properties it has been given.
                if (!this.DynamicObjectType.Properties.Contains(key) && !this.DynamicObjectType.Properties.Contains(name)) this.DynamicObjectType.RegisterSimpleProperty(key, typeof(object));
            }
        }

        public object this[DynamicProperty property]
        {
            get { return this[property.Name]; }
            set { this[property.Name] = value; }
        }

        public object this[int index]
        {
            get { return this[this.PropertyAt(index)]; }
            set { this[this.PropertyAt(index)] = value; }
        }

        /// <summary>[0] is the primary key; a later index is the type's property at that place (a query's column).</summary>
        private string PropertyAt(int index)
            => index > 0 && index < this.DynamicObjectType.Properties.Count ? this.DynamicObjectType.Properties[index].Name : this.DynamicObjectType.PrimaryKeyName;

        public override string ToString() => Newtonsoft.Json.JsonConvert.SerializeObject(HostStandIn.Store.ToPlain(this));

        public bool TryGetValue(string name, out object value)
        {
            var key = ResolveKey(name);
            value = key == null ? null : _values[key];
            return key != null;
        }

        /// <summary>Dirty once a value has been set on it.</summary>
        public DataEntityState DataEntityState { get; private set; } = new DataEntityState();

        internal void Put(string key, object value)
        {
            _values[key] = value;
            if (!this.DynamicObjectType.Properties.Contains(key)) this.DynamicObjectType.RegisterSimpleProperty(key, typeof(object));
        }
    }

    public class DataEntityState
    {
        public bool DataEntityDirty { get; internal set; }
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        public DynamicObjectCollection() : this(null, null) { }

        public DynamicObjectCollection(DynamicObjectType dt, object parent = null)
        {
            this.DynamicCollectionItemPropertyType = dt ?? new DynamicObjectType("Entry");
            this.Parent = parent;
        }

        public DynamicObjectType DynamicCollectionItemPropertyType { get; private set; }

        public object Parent { get; set; }

        public void AddRange(IEnumerable<DynamicObject> items)
        {
            foreach (var item in items) this.Add(item);
        }

        protected override void InsertItem(int index, DynamicObject item)
        {
            if (this.Parent is DynamicObject) item.Parent = (DynamicObject)this.Parent;
            base.InsertItem(index, item);
        }
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IDataEntityType
    {
        string Name { get; }
        DynamicPropertyCollection Properties { get; }
    }

    public interface ISimpleProperty
    {
        object GetValue(object obj);
    }

    public class DynamicObjectType : IDataEntityType
    {
        public DynamicObjectType(string name)
        {
            this.Name = name;
            this.Properties = new DynamicPropertyCollection();
        }

        public string Name { get; set; }

        public string PrimaryKeyName { get; set; } = "Id";

        public DynamicPropertyCollection Properties { get; private set; }

        public DynamicProperty PrimaryKey => this.Properties.FirstOrDefault(p => string.Equals(p.Name, this.PrimaryKeyName, StringComparison.OrdinalIgnoreCase)) ?? new DynamicProperty(this.PrimaryKeyName, typeof(object));

        public DynamicProperty RegisterSimpleProperty(string name, Type type)
        {
            var p = new DynamicProperty(name, type);
            this.Properties.Add(p);
            return p;
        }
    }

    public class DynamicProperty
    {
        public DynamicProperty(string name, Type type)
        {
            this.Name = name;
            this.PropertyType = type;
        }

        public string Name { get; set; }

        public Type PropertyType { get; set; }

        public object GetValue(DynamicObject obj) => obj[this.Name];

        public void SetValue(DynamicObject obj, object value) => obj[this.Name] = value;

        public T GetValue<T>(DynamicObject obj) => (T)obj[this.Name];

        /// <summary>The type of a property holding a data object (null for a simple property).</summary>
        public IDataEntityType ComplexPropertyType { get; set; }

        public List<Attribute> Attributes { get; private set; } = new List<Attribute>();

        public object[] GetCustomAttributes(Type type, bool inherit) => this.Attributes.Where(type.IsInstanceOfType).Cast<object>().ToArray();
    }

    public class DynamicCollectionProperty : DynamicProperty
    {
        public DynamicCollectionProperty(string name, DynamicObjectType itemType) : base(name, typeof(DynamicObjectCollection))
        {
            this.ItemType = itemType;
        }

        public DynamicObjectType ItemType { get; private set; }
    }

    public class DynamicPropertyCollection : KeyedCollection<string, DynamicProperty>
    {
        public DynamicPropertyCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(DynamicProperty item) => item.Name;

        public bool ContainsKey(string key) => this.Contains(key);

        /// <summary>A property of that name, FName and Name alike.</summary>
        public new bool Contains(string key) => base.Contains(key) || key.Length > 1 && (key[0] == 'F' || key[0] == 'f') && base.Contains(key.Substring(1)) || base.Contains("F" + key);
    }
}
