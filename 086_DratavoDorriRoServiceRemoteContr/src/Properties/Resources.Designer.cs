namespace Dratavo.DorriRo.Service.RemoteControl.RestApi.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Dratavo.DorriRo.Service.RemoteControl.RestApi.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bit depth must either be 24 or 32..
        /// </summary>
        public static string Error_InvalidBitDepth {
            get {
                return ResourceManager.GetString("Error_InvalidBitDepth", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Screen image quality must be between 10 and 100..
        /// </summary>
        public static string Error_InvalidImageQuality {
            get {
                return ResourceManager.GetString("Error_InvalidImageQuality", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Video recording settings must all be set..
        /// </summary>
        public static string Error_NullVideoRecordingSetting {
            get {
                return ResourceManager.GetString("Error_NullVideoRecordingSetting", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Color quality value is not one of '2bpp', '4bpp', '8bpp', '16bpp', or '32bpp'..
        /// </summary>
        public static string Error_UnrecognizedColourQuality {
            get {
                return ResourceManager.GetString("Error_UnrecognizedColourQuality", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unrecognized image format..
        /// </summary>
        public static string Error_UnrecognizedImageFormat {
            get {
                return ResourceManager.GetString("Error_UnrecognizedImageFormat", resourceCulture);
            }
        }
    }
}
