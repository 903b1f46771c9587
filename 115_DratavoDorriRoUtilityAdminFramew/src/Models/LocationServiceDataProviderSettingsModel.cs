using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>
/// A data provider's settings file (e.g. ciscosettings.json): the Kestrel HTTPS endpoint is
/// edited; every other entry is kept as read.
/// </summary>
public class LocationServiceDataProviderSettingsModel
{
    public KestrelSettings Kestrel { get; set; }

    [JsonExtensionData]
    public IDictionary<string, JToken> Other { get; set; }

    /// <summary>Writes the settings back to the file; false when that fails.</summary>
    public bool UpdateConfig(string path)
    {
        try
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
            return true;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return false;
        }
    }

    public class KestrelSettings
    {
        public EndpointsSettings Endpoints { get; set; } = new();

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }

    public class EndpointsSettings
    {
        public HttpsEndpoint HttpsInlineCertStore { get; set; } = new();

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }

    public class HttpsEndpoint
    {
        public string Url { get; set; }

        public CertificateSettings Certificate { get; set; } = new();

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }

    public class CertificateSettings
    {
        public string Subject { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Other { get; set; }
    }
}
