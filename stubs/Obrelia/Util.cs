// Replacement for the maker's library OBRELIA.Util (and OBRELIA.Util.Logging): the members the program calls.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace OBRELIA.Util
{
    /// <summary>
    /// Description of an enum value taken from a resource: the static string property
    /// <c>resourceKey</c> of <c>resourceType</c> (for example a generated Resources class).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;
        private readonly Type _resourceType;

        public LocalizableDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceKey = resourceKey;
            _resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                PropertyInfo property = _resourceType.GetProperty(_resourceKey,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return property != null ? (string)property.GetValue(null, null) : _resourceKey;
            }
        }
    }

    public static class EnumDescConverter
    {
        public static string GetLocalizableEnumDescription(this Enum value)
        {
            return GetEnumDescription(value);
        }

        /// <summary>
        /// The text of the value's description attribute, its name where it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var description = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : value.ToString();
        }
    }

    public static class VersionHelper
    {
        public static string GetFileVersion(Assembly assembly)
        {
            var fileVersion = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)
                .Cast<AssemblyFileVersionAttribute>().FirstOrDefault();
            return fileVersion != null ? fileVersion.Version : assembly.GetName().Version.ToString();
        }
    }
}

namespace OBRELIA.Util.Logging
{
    public static class LogHelper
    {
        public static string BytesToHexString(byte[] bytes)
        {
            return BytesToHexString(bytes, 0, bytes.Length);
        }

        public static string BytesToHexString(byte[] bytes, int offset, int count)
        {
            return BitConverter.ToString(bytes, offset, count).Replace('-', ' ');
        }
    }
}
