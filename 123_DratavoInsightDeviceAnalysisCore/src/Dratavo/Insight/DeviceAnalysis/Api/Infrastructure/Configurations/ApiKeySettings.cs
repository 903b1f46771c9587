/*
 * Holds one settable secret key string, the only value this settings type carries.
 */
namespace Dratavo.Insight.DeviceAnalysis.Api.Infrastructure.Configurations
{
    /// <summary>
    /// Represents the settings required for API key authentication.
    /// </summary>
    public class ApiKeySettings
    {
        public string SecretKey { get; set; }
    }
}
