/*
 * Data contract types for a device action request: a collection of target device ids plus the
 * action name, a message text, and whether delivery waits for offline devices. Each DataMember
 * name fixes the serialized field name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
  [DataContract]
  public class ActionModel
  {
    [DataMember(Name = "DeviceIds")]
    public Collection<string> DeviceIds { get; set; }

    [DataMember(Name = "ActionInfo")]
    public ActionInfoModel ActionInfo { get; set; }
  }

  [DataContract]
  public class ActionInfoModel
  {
    [DataMember(Name = "Action")]
    public string Action { get; set; }

    [DataMember(Name = "Message")]
    [Localizable(false)]
    public string Message { get; set; }

    [DataMember(Name = "QueueForOfflineDelivery")]
    public bool QueueForOfflineDelivery { get; set; }
  }
} 
