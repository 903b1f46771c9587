using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The "restApis" section: one <see cref="RestApiConfigElement"/> per REST API the product
    /// calls.
    /// </summary>
    public class RestApiConfigCollection : ConfigurationSection, IRestApiConfigCollection, IEnumerable<IRestApiConfig>
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public RestApiConfigElementCollection RestApis => (RestApiConfigElementCollection)this[""];

        public IRestApiConfig GetConfig(string name)
        {
            return RestApis.FirstOrDefault(restApi => restApi.Name == name);
        }

        public IEnumerator<IRestApiConfig> GetEnumerator()
        {
            return RestApis.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
