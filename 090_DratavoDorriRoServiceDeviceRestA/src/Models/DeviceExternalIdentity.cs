/*
 * Serializable pairing of a numeric connection id with an externally assigned device id, under
 * camel-case wire names.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
  [DataContract]
  public class DeviceExternalIdentity
  {
    [DataMember(Name = "mcConnectionId")]
    public int McConnectionId { get; set; }

    [DataMember(Name = "externalDeviceId")]
    public string ExternalDeviceId { get; set; }
  }
} 
