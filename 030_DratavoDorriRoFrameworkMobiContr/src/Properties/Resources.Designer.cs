using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace Dratavo.DorriRo.Framework.MobiControl.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    [SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling", Justification = "Resource file")]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Dratavo.DorriRo.Framework.MobiControl.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        internal static string AddMcConnection_AlreadyLinkedToAnotherDorriro
        {
            get
            {
                return ResourceManager.GetString("AddMcConnection_AlreadyLinkedToAnotherDorriro", resourceCulture);
            }
        }
        internal static string AddMcConnection_ConnectionWithSameAccessUrlExists
        {
            get
            {
                return ResourceManager.GetString("AddMcConnection_ConnectionWithSameAccessUrlExists", resourceCulture);
            }
        }
        internal static string AddMcConnection_ConnectionWithSameLocalAccessUrlExists
        {
            get
            {
                return ResourceManager.GetString("AddMcConnection_ConnectionWithSameLocalAccessUrlExists", resourceCulture);
            }
        }
        internal static string AddMcConnection_ConnectionWithSameNameExists
        {
            get
            {
                return ResourceManager.GetString("AddMcConnection_ConnectionWithSameNameExists", resourceCulture);
            }
        }
        internal static string AddMcConnection_DefaultConnectionExists
        {
            get
            {
                return ResourceManager.GetString("AddMcConnection_DefaultConnectionExists", resourceCulture);
            }
        }
        internal static string Authorization_NotAuthorized
        {
            get
            {
                return ResourceManager.GetString("Authorization_NotAuthorized", resourceCulture);
            }
        }
        internal static string Error_MCNotRegistered
        {
            get
            {
                return ResourceManager.GetString("Error_MCNotRegistered", resourceCulture);
            }
        }
        internal static string Error_NullPassword
        {
            get
            {
                return ResourceManager.GetString("Error_NullPassword", resourceCulture);
            }
        }
        internal static string MCConnection_DuplicateName_Error
        {
            get
            {
                return ResourceManager.GetString("MCConnection_DuplicateName_Error", resourceCulture);
            }
        }
        internal static string MCConnectionModel_FailedDecrypt_Error
        {
            get
            {
                return ResourceManager.GetString("MCConnectionModel_FailedDecrypt_Error", resourceCulture);
            }
        }
        internal static string MCConnectionModel_FailedEncrypt_Error
        {
            get
            {
                return ResourceManager.GetString("MCConnectionModel_FailedEncrypt_Error", resourceCulture);
            }
        }
        internal static string MCConnections_UpdateDefaultMC_Error
        {
            get
            {
                return ResourceManager.GetString("MCConnections_UpdateDefaultMC_Error", resourceCulture);
            }
        }
        internal static string MCServiceTokenRequest_NullResponse
        {
            get
            {
                return ResourceManager.GetString("MCServiceTokenRequest_NullResponse", resourceCulture);
            }
        }
    }
}
