using System.Runtime.Serialization;

using ComponentModel = System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    /// <summary>
    /// Settings of the REST transport, read from the system settings.
    /// </summary>
    [DataContract]
    public class RestMessageTransportConfig : IMessageRetryConfig
    {
        /// <summary>
        /// Further attempts after a failed send to a host.
        /// </summary>
        [ComponentModel.DefaultValue(2)]
        [ConfigurationSetting("Messaging.Rest.RetryCount")]
        [DataMember(Name = "retryCount")]
        public int RetryCount { get; set; }

        [ComponentModel.DefaultValue(1000)]
        [ConfigurationSetting("Messaging.Rest.RetryIntervalInMilliseconds")]
        [DataMember(Name = "retryIntervalInMilliseconds")]
        public int RetryIntervalInMilliseconds { get; set; }
    }
}
