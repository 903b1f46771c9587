/*
 * Model holding a single friendly name string for an authorization, marked as a data contract.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McAuthorization
    {
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string FriendlyName { get; set; }
    }
}
