/*
 * Holds the tenant and data-source identifiers taken from a decoded access token; the
 * parameterless constructor leaves both null, while the two-argument one assigns them in order.
 */
#region using

using System.Text.Json.Serialization;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// Class representing a decoded JWT Access Token.
    /// </summary>
    public class JWTDecodedTokenModel
    {
        public JWTDecodedTokenModel()
        {

        }

        public JWTDecodedTokenModel(string tenant, string dataSource)
        {
            TenantId = tenant;
            DataSourceId = dataSource;
        }

        public string TenantId { get; set; }
        public string DataSourceId { get; set; }
    }
}
