using System;
using System.ComponentModel;
using System.Globalization;

namespace BeamEC2.Utilities.Helpers
{
    /// <summary>
    /// A TypeConverter for Enums with support for Description attributes
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        /// <summary>
        /// Initializes a new instance of EnumDescriptionTypeConverter.
        /// </summary>
        /// <param name="type">Type of the enum.</param>
        public EnumDescriptionTypeConverter(Type type) : base(type) { }

        /// <summary>
        /// Converts the given value object to the specified destination type.
        /// 
        /// Returns description attribute if available, else original value.
        /// 
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A CultureInfo. If not supplied, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>An Object that represents the converted value.</returns>
        /// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null. </exception>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed. </exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only conversions to string use descriptions. Every other target type goes through
            // EnumConverter unchanged.
            if (destinationType != typeof(string))
                return base.ConvertTo(context, culture, value, destinationType);

            // A null value, or a value whose name is not a single field (for example combined
            // flags), has no field and falls back to the base conversion.
            var fi = value?.GetType().GetField(value.ToString());

            if (fi == null)
                return base.ConvertTo(context, culture, value, destinationType);

            // Only the first DescriptionAttribute counts. An empty description falls back to the
            // enum name, so the result is never an empty string from here.
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description) ? attributes[0].Description : value.ToString();
        }
    }
}
