// Stand-in for the host platform's base types (not the real thing): context, locale values, resources, utilities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Kingdee.BOS
{
    /// <summary>The session: user, organisation, data centre and locale, filled by the caller.</summary>
    public class Context
    {
        public long UserId { get; set; } = 100;
        public string UserName { get; set; } = "demo";
        public string DataCenterName { get; set; } = "Demo";
        public string DBId { get; set; } = "demo";
        public CultureInfo UserLocale { get; set; } = new CultureInfo("zh-CN");
        /// <summary>The user's region (number and currency formats): that of the user's locale.</summary>
        public CultureInfo Region => this.UserLocale;
        public string DisplayVersion { get; set; } = "1.0";
        public OrganizationInfo CurrentOrganizationInfo { get; set; } = new OrganizationInfo { ID = 1, Name = "Org", FunctionIds = new List<long>() };
        /// <summary>The client the user came in from ("XT" for YunZhiJia), empty by default.</summary>
        public string EntryRole { get; set; }
        /// <summary>Whether the data centre has several organisations (the data file's context "multiOrg", true by default).</summary>
        public bool IsMultiOrg { get; set; } = true;

        /// <summary>The stand-in's host is no standard edition.</summary>
        public bool IsStandardEdition() => false;
    }

    /// <summary>The host's configuration; the example's data file may set it ("config").</summary>
    public class KDConfiguration
    {
        public static KDConfiguration Current => HostStandIn.Host.Current.Configuration;

        public string KingdeeMobileBosUrl { get; set; } = "http://localhost/mobile/";

        public string KingdeeUrl { get; set; } = "http://localhost/";
    }

    public class OrganizationInfo
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public List<long> FunctionIds { get; set; }
        public string AcctOrgType { get; set; }
    }

    /// <summary>A text in several locales, keyed by locale id (2052 the default).</summary>
    public class LocaleValue : Dictionary<int, string>, IComparable
    {
        public LocaleValue() { }

        public LocaleValue(string value, int lcid = 2052) { this[lcid] = value; }

        public override string ToString() => this.ContainsKey(2052) ? this[2052] : this.Values.FirstOrDefault() ?? "";

        public int CompareTo(object obj) => string.CompareOrdinal(this.ToString(), obj?.ToString());

        public static implicit operator string(LocaleValue value) => value?.ToString();
    }

    /// <summary>Marks a plug-in the platform may reload while running.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute { }
    public class KDBusinessException : Exception
    {
        public KDBusinessException(string code, string message) : base(message) { }
    }

    public class KDException : Exception
    {
        public KDException(string code, string message) : base(message) { this.Code = code; }

        public string Code { get; private set; }
    }

    public enum KDDbType
    {
        String,
        Int32,
        Int64,
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS,
        BASE,
        MOB,
        MOBILE,
        SL,
        SCM,
        FORM,
        WEB,
        FAP,
        BD,
    }

    public static class ResManager
    {
        /// <summary>Returns its text (formatted with its arguments).</summary>
        public static string LoadKDString(string text, string id, SubSystemType subSystem, params object[] args)
            => args == null || args.Length == 0 ? text : string.Format(text, args);

        public static string LoadKDString(string text, string id) => text;
    }

    public static class BrandResourceHelper
    {
        /// <summary>The product's brand name, from the host's resources: the Brand row's Name, else empty.</summary>
        public static string GetDefaultBrandName() => Convert.ToString(HostStandIn.Host.Current.Store.Rows("Brand").FirstOrDefault()?["Name"]) ?? "";
    }
}

namespace Kingdee.BOS.Util
{
    public static class StringUtils
    {
        public static bool EqualsIgnoreCase(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static byte[] GetUtf8Bytes(this string s) => System.Text.Encoding.UTF8.GetBytes(s);

        public static string ToBase64(this byte[] bytes) => Convert.ToBase64String(bytes);

        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>Joins two filters with the operator; an empty one is left out.</summary>
        public static string JoinFilterString(string filter, string other, string op)
            => string.IsNullOrWhiteSpace(filter) ? other : string.IsNullOrWhiteSpace(other) ? filter : filter + " " + op + " " + other;

        public static string SubStr(this string value, int start, int length, string defaultValue = "")
            => value == null || start < 0 || length < 0 || start + length > value.Length ? defaultValue : value.Substring(start, length);

        public static bool IsNullOrEmptyOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>The part at that place (from 1) of the text split by the separator, else empty.</summary>
        public static string GetString(string value, int index, string separator)
        {
            var parts = (value ?? "").Split(new[] { separator }, StringSplitOptions.None);
            return index >= 1 && index <= parts.Length ? parts[index - 1] : "";
        }
    }

    /// <summary>Marks a plug-in that the platform may reload while running.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute { }

    public static class ListUtils
    {
        public static bool IsEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> value) => value == null || !value.Any();
    }

    public static class ObjectUtils
    {
        public static bool IsNullOrEmptyOrWhiteSpace(this object value) => value == null || string.IsNullOrWhiteSpace(value.ToString());

        public static bool IsNullOrEmpty(this object value) => value == null || value.ToString() == "";

        public static string Object2String(object value) => value?.ToString() ?? "";

        public static string GetString(object value) => value?.ToString() ?? "";

        /// <summary>A deep copy of an object graph (shared references stay shared in the copy).</summary>
        public static object CreateCopy(object value) => Copy(value, new Dictionary<object, object>(new SameReference()));

        private static object Copy(object value, Dictionary<object, object> done)
        {
            if (value == null || value is string || value is Type || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum || value is decimal || value is DateTime || value is IEqualityComparer<string>) return value;
            object copy;
            if (done.TryGetValue(value, out copy)) return copy;
            var type = value.GetType();
            if (type.IsArray)
            {
                var array = (Array)value;
                var newArray = (Array)array.Clone();
                done[value] = newArray;
                if (!type.GetElementType().IsPrimitive)
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), done), i);
                return newArray;
            }
            copy = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            done[value] = copy;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    f.SetValue(copy, Copy(f.GetValue(value), done));
            return copy;
        }

        private class SameReference : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);

            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }
    }

    public static class PathUtils
    {
        /// <summary>A path under the web host's physical application path.</summary>
        public static string GetPhysicalPath(string folder, string fileName)
            => System.IO.Path.Combine(Convert.ToString(AppDomain.CurrentDomain.GetData(".appPath")) ?? "", folder, fileName);
    }

    public static class DateTimeFormatUtils
    {
        /// <summary>Milliseconds since 1970-01-01 UTC, by the machine's clock.</summary>
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Kingdee.BOS.Core
{
    public static class KeyConst
    {
        /// <summary>The temporary folder under the web host's physical path that files travel through.</summary>
        public const string TEMPFILEPATH = "FileUpLoadServices/UploadFiles";
        public const string EMPTYTIP = "emptytip";
    }
}

namespace Kingdee.BOS.Log
{
    /// <summary>The platform's log: lines go into the host's log.</summary>
    public static class Logger
    {
        public static void Debug(string category, string message) => HostStandIn.Host.Write("log debug " + category + " " + message);

        public static void Error(string category, string message, Exception ex) => HostStandIn.Host.Write("log error " + category + " " + message);
    }

    public static class LoggerWithContext
    {
        public static void Error(Context ctx, string category, string message, Exception ex) => HostStandIn.Host.Write("log error " + category + " " + message);
    }
}

namespace Kingdee.BOS.Mobile.Metadata.ControlDataEntity
{
    public class GridItem
    {
        public string FKey { get; set; }
        public LocaleValue FCaption { get; set; }
        public string FIcon { get; set; }
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public bool ShowBadge { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public LocaleValue BadgeDefaultText { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BadgeBackColor { get; set; }
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public int BadgeType { get; set; }
    }
}

namespace Kingdee.BOS.Common.Entity
{
    /// <summary>The platform's field type codes (a field's FieldType).</summary>
    public enum FieldType
    {
        Text = 1,
        Integer = 2,
        Decimal = 3,
        DateTime = 4,
        BaseData = 5,
        Other = 9,
    }
}
