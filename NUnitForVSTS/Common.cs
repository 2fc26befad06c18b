namespace NUnitForVSTS
{
    using System;
    using System.Reflection;

    using NUnit.Core;

    /// <summary>Reflection helpers shared by the package's classes.</summary>
    internal static class Common
    {
        /// <summary>
        /// Returns the member's attribute with the given full type name, or null. The name is
        /// matched rather than the type, so any NUnit framework version's attribute is found.
        /// </summary>
        internal static Attribute GetAttribute(ICustomAttributeProvider member, string attributeName)
        {
            return Reflect.GetAttribute(member, attributeName, true);
        }
    }
}
