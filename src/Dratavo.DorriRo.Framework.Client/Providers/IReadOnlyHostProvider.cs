using System;
using System.Collections.Generic;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Model;

namespace Dratavo.DorriRo.Framework.Client.Providers
{
    /// <summary>
    /// The hosts of the product, read-only.
    /// </summary>
    public interface IReadOnlyHostProvider
    {
        /// <summary>
        /// The host this process runs on.
        /// </summary>
        HostModel CurrentHost { get; }

        IEnumerable<HostModel> GetHosts();

        IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive);

        HostModel GetHost(Guid id);

        ValraNixUri GetValraNixUri();
    }
}
