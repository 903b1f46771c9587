// Resource accessors for Properties/Resources.resx (written from the names the code uses).
using System.Globalization;
using System.Resources;

namespace Dratavo.DorriRo.Framework.Client.Properties
{
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Dratavo.DorriRo.Framework.Client.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string HealthCheck_RestApi_Format_Error => ResourceManager.GetString("HealthCheck_RestApi_Format_Error", Culture);
    }
}
