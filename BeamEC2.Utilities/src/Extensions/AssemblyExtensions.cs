using System;
using System.Linq;
using System.Reflection;

namespace BeamEC2.Utilities.Extensions
{
    public static class AssemblyExtensions
    {
        public static string GetAssemblyAttributeValue(this Assembly assembly, Type attribute, string property)
        {
            var attributes = assembly.GetCustomAttributes(attribute, true)
                .Cast<Attribute>()
                .ToArray();
            // An assembly without the attribute yields an empty string rather than throwing.
            if (attributes.Length == 0) 
                return string.Empty;
            
            var theAttribute = attributes.First();
            
            if (theAttribute == null)
                return string.Empty;
            
            // Non-public and inherited instance properties are searched too. A property name that
            // does not match gives null, and the null-conditional chain below turns that into an
            // empty string.
            var propertyInfo = theAttribute.GetType().GetTypeInfo()
                .GetProperty(property, BindingFlags.Instance | BindingFlags.Public |
                                         BindingFlags.FlattenHierarchy | BindingFlags.NonPublic);

            var propValue = propertyInfo?.GetValue(theAttribute, null);
            return propValue?.ToString() ?? string.Empty;
        }
        public static string Title(this Assembly @this)
        {
            return GetAssemblyAttributeValue(@this, typeof(AssemblyTitleAttribute), "Title");
        }
        public static string Copyright(this Assembly @this)
        {
            return GetAssemblyAttributeValue(@this, typeof(AssemblyCopyrightAttribute), "Copyright");
        }
    }
}
