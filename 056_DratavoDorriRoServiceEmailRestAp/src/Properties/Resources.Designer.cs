namespace Dratavo.DorriRo.Service.Email.RestApi.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("Dratavo.DorriRo.Service.Email.RestApi.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to &lt;div style="color:#808080"&gt;{0}&lt;/div&gt;&lt;div&gt;{1}&lt;/div&gt;.
        /// </summary>
        public static string Body_OutboundEmailTemplateHTMLFormat {
            get {
                return ResourceManager.GetString("Body_OutboundEmailTemplateHTMLFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ##- Please type your reply above this line -##.
        /// </summary>
        public static string Body_ReplyDelimeterText {
            get {
                return ResourceManager.GetString("Body_ReplyDelimeterText", resourceCulture);
            }
        }
    }
}
