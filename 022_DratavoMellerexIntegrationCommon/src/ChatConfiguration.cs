/*
 * Holds the three chat switches that ChatIntegrationConfig reads from the system database.
 */
namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public class ChatConfiguration
    {
        public bool IsAdhocEnabled { get; set; }
        public bool IsSupportRequestEnabled { get; set; }
        public bool IsAdminDisabled { get; set; }
    }
}
