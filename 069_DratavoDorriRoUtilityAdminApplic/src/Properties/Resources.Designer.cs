namespace Dratavo.DorriRo.Utility.Admin.Application.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Dratavo.DorriRo.Utility.Admin.Application.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DorriRo Admin Utility.
        /// </summary>
        internal static string Title {
            get {
                return ResourceManager.GetString("Title");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to © {0} Dratavo. All rights reserved..
        /// </summary>
        internal static string Copyright {
            get {
                return ResourceManager.GetString("Copyright");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unexpected error occurred and the application will close: {0}.
        /// </summary>
        internal static string Error_Unhandled_Exception {
            get {
                return ResourceManager.GetString("Error_Unhandled_Exception");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to enabled.
        /// </summary>
        internal static string Enabled {
            get {
                return ResourceManager.GetString("Enabled");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to disabled.
        /// </summary>
        internal static string Disabled {
            get {
                return ResourceManager.GetString("Disabled");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Experimental mode.
        /// </summary>
        internal static string ExperimentalMode_Title {
            get {
                return ResourceManager.GetString("ExperimentalMode_Title");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Experimental mode is now {0}. The application restarts to apply the change..
        /// </summary>
        internal static string ExperimentalMode_Message {
            get {
                return ResourceManager.GetString("ExperimentalMode_Message");
            }
        }
    }
}
