using System.Globalization;
using System.Resources;

namespace Dratavo.DorriRo.Service.Workflow.RestApi.Properties
{
    /// <summary>
    /// The workflow service's strings (Properties/Resources.resx).
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Dratavo.DorriRo.Service.Workflow.RestApi.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Opens the subject of an unsubscribe e-mail; the ticket id follows it.
        /// </summary>
        public static string Unsubscribe_Caption => ResourceManager.GetString("Unsubscribe_Caption", Culture);
    }
}
