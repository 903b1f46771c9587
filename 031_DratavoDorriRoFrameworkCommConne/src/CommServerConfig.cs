/*
 * Binds the comm server's settings from a configuration section. Each property reads and writes
 * the section's base indexer under its attribute name and casts the stored value to the property
 * type.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    [ExcludeFromCodeCoverage]
    public class CommServerConfig : ConfigurationSection
    {
        /// <summary>
        /// The name in the attribute and the indexer key must match, or the getter reads a property
        /// the section never declared.
        /// </summary>
        [ConfigurationProperty("certificateThumbprint")]
        public string CertificateThumbprint
        {
            get => (string) base["certificateThumbprint"];
            set => base["certificateThumbprint"] = value;
        }

        [ConfigurationProperty("port")]
        public int Port
        {
            get => (int) base["port"];
            set => base["port"] = value;
        }

        [ConfigurationProperty("queueMinThreads")]
        public int QueueMinThreads
        {
            get => (int) base["queueMinThreads"];
            set => base["queueMinThreads"] = value;
        }

        [ConfigurationProperty("queueMaxThreads")]
        public int QueueMaxThreads
        {
            get => (int) base["queueMaxThreads"];
            set => base["queueMaxThreads"] = value;
        }

        [ConfigurationProperty("queueMaxBurstThreads")]
        public int QueueMaxBurstThreads
        {
            get => (int) base["queueMaxBurstThreads"];
            set => base["queueMaxBurstThreads"] = value;
        }

        [ConfigurationProperty("pulseInterval")]
        public int PulseInterval
        {
            get => (int) base["pulseInterval"];
            set => base["pulseInterval"] = value;
        }
    }
}
