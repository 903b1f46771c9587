namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Resource manager that the generated <c>Resources</c> classes of the modules look strings up through.
    /// A string left empty in a culture's resources falls back to the neutral resources.
    /// </summary>
    public class DratavoResourceManager : ResourceManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DratavoResourceManager"/> class.
        /// </summary>
        /// <param name="baseName">The root name of the resource file.</param>
        /// <param name="assembly">The main assembly for the resources.</param>
        public DratavoResourceManager(string baseName, Assembly assembly)
            : base(baseName, assembly)
        {
        }

        /// <summary>
        /// Replaces the resource manager of a generated <c>Resources</c> class with a <see cref="DratavoResourceManager"/>
        /// over the same resources.
        /// </summary>
        /// <param name="resourcesType">The generated <c>Resources</c> class.</param>
        public static void ReplaceResourcesResourceManager(Type resourcesType)
        {
            if (resourcesType == null)
            {
                throw new ArgumentNullException(nameof(resourcesType));
            }

            const BindingFlags StaticMember = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var current = (ResourceManager)resourcesType.GetProperty("ResourceManager", StaticMember).GetValue(null);
            resourcesType.GetField("resourceMan", StaticMember).SetValue(null, new DratavoResourceManager(current.BaseName, resourcesType.Assembly));
        }

        /// <summary>
        /// Gets the string for the culture, or the neutral string when the culture's one is empty.
        /// </summary>
        /// <param name="name">The name of the resource.</param>
        /// <param name="culture">The culture to look up.</param>
        /// <returns>The resource string.</returns>
        public override string GetString(string name, CultureInfo culture)
        {
            string value = base.GetString(name, culture);
            return string.IsNullOrEmpty(value) ? base.GetString(name, CultureInfo.InvariantCulture) : value;
        }
    }
}
