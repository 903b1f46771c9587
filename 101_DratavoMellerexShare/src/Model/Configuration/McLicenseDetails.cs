/*
 * License details; the two nullable members are left out of written JSON when null, while the
 * registration code and McInstallationId are always written.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class McLicenseDetails
    {
        public string McRegistrationCode { get; set; }
        public Guid McInstallationId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Guid? HdInstallationId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTime? LastUpdateTime { get; set; }
    }
}
