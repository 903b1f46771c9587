using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The "services" section: the id of this host and one entry per hosted service.
    /// <code>
    /// &lt;services hostId="..."&gt;
    ///   &lt;add name="system" port="..." endPoint="..." /&gt;
    /// &lt;/services&gt;
    /// </code>
    /// </summary>
    public class ServiceConfigCollection : ConfigurationSection, IEnumerable<ServiceConfigSection>
    {
        [ConfigurationProperty("hostId", IsRequired = false)]
        public Guid HostId
        {
            get => (Guid)this["hostId"];
            set => this["hostId"] = value;
        }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ServiceConfigElementCollection Services
        {
            get => (ServiceConfigElementCollection)this[""];
        }

        /// <summary>
        /// Returns the entry of the named service, or null when there is none.
        /// </summary>
        public ServiceConfigSection GetConfig(string name)
        {
            return Services.FirstOrDefault(service => service.Name == name);
        }

        /// <inheritdoc />
        public IEnumerator<ServiceConfigSection> GetEnumerator()
        {
            return Services.GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
