using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

// ReSharper disable ConvertPropertyToExpressionBody

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Properties
{
    /// <summary>
    /// Provides a strongly typed resource class to look-up localized strings and such.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Dratavo.DorriRo.Framework.MobiControl.Client.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string HealthCheck_MobiControl_Error
        {
            get { return ResourceManager.GetString("HealthCheck_MobiControl_Error", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string HealthCheck_MobiControl_Success
        {
            get { return ResourceManager.GetString("HealthCheck_MobiControl_Success", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string HealthCheck_MobiControl_Version_Unsupported
        {
            get { return ResourceManager.GetString("HealthCheck_MobiControl_Version_Unsupported", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string HealthCheck_MobiControl_WebConsole_Error
        {
            get { return ResourceManager.GetString("HealthCheck_MobiControl_WebConsole_Error", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string HealthCheck_MobiControl_WebConsole_Success
        {
            get { return ResourceManager.GetString("HealthCheck_MobiControl_WebConsole_Success", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string No_connection_string_to_MC_database_specified
        {
            get { return ResourceManager.GetString("No_connection_string_to_MC_database_specified", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string No_MC_Client_identifier_specified
        {
            get { return ResourceManager.GetString("No_MC_Client_identifier_specified", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string No_MC_Client_secret_hash_specified
        {
            get { return ResourceManager.GetString("No_MC_Client_secret_hash_specified", resourceCulture); }
        }

        /// <summary>
        /// My resource lookup.
        /// </summary>
        internal static string No_ValraNix_URL_suffix_specified
        {
            get { return ResourceManager.GetString("No_ValraNix_URL_suffix_specified", resourceCulture); }
        }
    }
}
