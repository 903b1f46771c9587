namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Helpers over the loaded assemblies.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Name of the static class each module assembly initializes itself with.
        /// </summary>
        private const string ModuleInitializerTypeName = "ModuleInitializer";

        /// <summary>
        /// Name of the public static parameterless method of that class.
        /// </summary>
        private const string InitializeMethodName = "Initialize";

        /// <summary>
        /// Runs <c>ModuleInitializer.Initialize()</c> of every loaded DorriRo assembly.
        /// </summary>
        public static void RunModuleInitializer()
        {
            var initializers = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetName().Name.StartsWith("Dratavo.", StringComparison.Ordinal))
                .SelectMany(LoadableTypes)
                .Where(t => t.Name == ModuleInitializerTypeName)
                .Select(t => t.GetMethod(InitializeMethodName, BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null))
                .Where(m => m != null)
                .ToList();

            foreach (MethodInfo initialize in initializers)
            {
                initialize.Invoke(null, null);
            }
        }

        /// <summary>
        /// The types of an assembly that load here: a loaded assembly may hold types over a
        /// framework this process lacks (the WPF admin pages on Linux), which are skipped.
        /// </summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        /// <summary>
        /// Gets the last four-digit year of the assembly's copyright notice, or null when it has none.
        /// </summary>
        public static int? GetCopyrightYear(this Assembly assembly)
        {
            string copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            Match year = copyright == null ? Match.Empty : Regex.Matches(copyright, @"\b\d{4}\b").LastOrDefault() ?? Match.Empty;
            return year.Success ? int.Parse(year.Value, CultureInfo.InvariantCulture) : null;
        }
    }
}
