using System;

// ReSharper disable once CheckNamespace
namespace PrisaDex.NdiGroupEditor
{
    /// <summary>
    /// This attribute is primarly used for memory optimizations when saving data to the Registry.
    /// It allows us to check if a value in the Registry is set to default and therefore
    /// we don't need to save them to the Registry.
    /// </summary>
    public class DefaultValueAttribute : Attribute
    {
        /// <summary>
        /// Used for checking against the value of the variable this Attribute is attached to.
        /// </summary>
        public readonly object Value;

        /// <summary>
        /// Create a new instance of <see cref="DefaultValueAttribute"/>
        /// </summary>
        /// <param name="value"></param>
        public DefaultValueAttribute(object value)
        {
            // Stored exactly as passed, with no type conversion, so it may be null or of a type
            // other than the field it decorates.
            Value = value;
        }
    }
}
