using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Properties;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation
{
    /// <summary>
    /// Generic module initializer class for initialization of resources in the assembly.
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes resources in the current assembly.
        /// </summary>
        public static void Initialize()
        {
            // Hands this assembly's Resources type to the shared resource manager so its localized
            // text can be looked up; call this at startup, before that text is read.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
