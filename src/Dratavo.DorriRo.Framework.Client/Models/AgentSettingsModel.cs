using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// The default settings of the agents, kept in the system settings.
    /// </summary>
    [DataContract]
    public class AgentSettingsModel
    {
    }
}
