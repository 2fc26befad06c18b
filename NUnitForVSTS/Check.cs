namespace NUnitForVSTS
{
    using System;

    /// <summary>Argument checks shared by the test element and the package.</summary>
    internal static class Check
    {
        /// <summary>Throws ArgumentNullException naming the argument when it is null.</summary>
        internal static void NotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
