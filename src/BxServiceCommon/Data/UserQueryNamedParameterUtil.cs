using System;
using System.Globalization;

namespace BxServiceCommon.Data
{
    /// <summary>
    /// Carries values to the service and back as text: Type is the full name of the value's type,
    /// Value its text in the invariant culture (a DateTime in round-trip form, a null as null).
    /// </summary>
    public static class UserQueryNamedParameterUtil
    {
        public static UserQueryNamedParameter Serialize(string name, object value)
        {
            UserQueryNamedParameter ret = new UserQueryNamedParameter { Name = name };
            if (value != null)
            {
                ret.Type = value.GetType().FullName;
                ret.Value = value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return ret;
        }

        /// <summary>
        /// Gives back a value of the named type from its text; for a type name it does not know,
        /// the text itself.
        /// </summary>
        public static object DeserializeObjValue(string type, string value)
        {
            Type t = type == null || value == null ? null : Type.GetType(type);
            if (t == typeof(DateTime))
                return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (t != null && typeof(IConvertible).IsAssignableFrom(t))
                return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
