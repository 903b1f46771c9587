namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    using System.Collections.Generic;
    using Dratavo.DorriRo.Framework.Core.DataProviders;

    /// <summary>
    /// Reads all hosts and maps their public ids to row ids as well.
    /// </summary>
    public interface IHostDataProviderEx : IHostDataProvider, IDataProviderWithPublicIdMapping
    {
        ICollection<HostData> GetAll();
    }
}
