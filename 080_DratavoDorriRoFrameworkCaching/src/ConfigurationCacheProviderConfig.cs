/*
 * Settings for ConfigurationCacheProvider: whether changes are published, and the service name
 * used in message names. ShouldUseMessenger is set to true in both the constructor and
 * OnDeserializing. Data-contract deserialization skips constructors, so the OnDeserializing call
 * keeps the value true when the data omits it.
 */
namespace Dratavo.DorriRo.Framework.Caching
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ConfigurationCacheProviderConfig
    {
        [DataMember(Name = "ShouldUseMessenger")]
        public bool ShouldUseMessenger
        {
            get;
            set;
        }

        [DataMember(Name = "ServiceName")]
        public string ServiceName
        {
            get;
            set;
        }

        public ConfigurationCacheProviderConfig()
        {
            ShouldUseMessenger = true;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ShouldUseMessenger = true;
        }
    }
}
