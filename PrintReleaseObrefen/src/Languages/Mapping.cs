using System;using System.Reflection;

namespace Languages
{
    /// <summary>
    /// Panel strings the code asks for by name; each carries its language-string code.
    /// </summary>
    public enum Strings
    {
        [StringValue("45068")]
        CardReaderAuthFields, //device prompt when a card reader is fitted
        [StringValue("45069")]
        LdapAuthFields //device prompt for user name and password
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string Value;

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public class Mapping
    {
        /// <summary>
        /// The language-string code of an enum value, or its name when it has none.
        /// </summary>
        public static string GetEnumStringValue(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            StringValueAttribute[] attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : value.ToString();
        }
    }
}
