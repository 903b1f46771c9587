/*
 * Holds the tenant and data source read from a validated access token; either value is null when
 * its claim is missing.
 */
namespace Landanix.Shared
{
    public class JWTDecodedTokenModel
    {
        public string TenantId { get; set; }
        public string DataSourceId { get; set; }

        public JWTDecodedTokenModel()
        {
        }

        public JWTDecodedTokenModel(string tenant, string dataSource)
        {
            this.TenantId = tenant;
            this.DataSourceId = dataSource;
        }
    }
}
