using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    /// <summary>
    /// Pool payload for System.Text.Json; unlike ProfileModel it does not use Newtonsoft
    /// attributes, so the two serializers must not be swapped.
    /// </summary>
    public class PoolContract
    {
        [JsonPropertyName("color")]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets group ids assigned to pool.
        /// </summary>
        [JsonPropertyName("groupList")]
        public IEnumerable<int> GroupList { get; set; }

        /// <summary>
        /// Non-nullable, so a missing "mcInstanceId" reads as 0.
        /// </summary>
        [JsonPropertyName("mcInstanceId")]
        public int McInstanceId { get; set; }

        /// <summary>
        ///Gets or sets the Pool id.
        /// </summary>
        [JsonPropertyName("poolId")]
        public int? PoolId { get; set; }

        /// <summary>
        /// Gets or sets pool name.
        /// </summary>
        [JsonPropertyName("poolName")]
        public string PoolName { get; set; }

        /// <summary>
        /// Each entry maps to the security framework type through ToEntity.
        /// </summary>
        [JsonPropertyName("rolePermissions")]
        public IEnumerable<UpdateResourceRolesEntity> RolePermissions { get; set; }
    }
}
