/*
 * License details whose two nullable members are left out of JSON output while null, so serialized
 * payloads carry them only once they are set.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class McLicenseDetails
{
    public string McRegistrationCode { get; set; }
    public Guid McInstallationId { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? HdInstallationId { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTime? LastUpdateTime { get; set; }
}
