/*
 * Settings object that holds one string, SecretKey, for API key configuration.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Infrastructure.Configurations
{
    public class ApiKeySettings
    {
        public string SecretKey { get; set; }
    }
}
