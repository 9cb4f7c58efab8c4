using System;
using System.Reflection;

namespace ObreVik
{
    public static class EnumUtil
    {
        /// <summary>
        /// Gets the attribute of an enum.
        /// </summary>
        /// <typeparam name="TypeAttribute">The type of the type attribute.</typeparam>
        /// <param name="aEnumValue">The a enum value.</param>
        /// <returns>TypeAttribute.</returns>
        public static TypeAttribute GetAttribute<TypeAttribute>(this Enum aEnumValue)
            where TypeAttribute : System.Attribute
        {
            // Stays null when the value has no matching attribute, so callers must check for null.
            TypeAttribute attr = default(TypeAttribute);

            // Get the type of the enum
            System.Type type = aEnumValue.GetType();

            // Get the member info, this will allow us to read the Field attributes
            FieldInfo memberInfo = type.GetField(aEnumValue.ToString());

            // Grab the attributes
            TypeAttribute[] attributes = memberInfo.GetCustomAttributes(typeof(TypeAttribute), false) as TypeAttribute[];
            // Only the first match is returned if the attribute allows several.
            if (attributes.Length > 0)
            {
                attr = attributes[0];
            }

            return attr;
        }
    }
}
