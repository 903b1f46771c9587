namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;

    /// <summary>
    /// The <see cref="PropertyInfo"/> with the type that has been determined
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PropertyInfoWithType
    {
        /// <summary>
        /// Gets or sets the property info.
        /// </summary>
        public required PropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Gets or sets the type of the containing.
        /// </summary>
        public required Type ContainingType { get; set; }
    }
}
