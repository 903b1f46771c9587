/*
 * Adapts the database provider for XVA instances to the contract model, mapping XvaInstanceData to
 * XvaInstance and back. Each method forwards to the provider with CancellationToken.None, so none
 * of these calls can be cancelled by the caller. Reads go through Map, which copies the same six
 * fields that UpdateXvaInstance copies in the other direction.
 */
using log4net;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;

namespace Dratavo.DorriRo.Service.CameraStreaming.Database;

public interface IXvaInstanceDataService
{
    Task<XvaInstance?> GetXvaInstanceById(int id);
    Task<IEnumerable<XvaInstance>> GetAllXvaInstances();
    Task DeleteXvaInstance(int id);
    Task UpdateXvaInstance(XvaInstance xvaInstance);
    Task ClearRunningStatus();
}

public class SqlXvaInstanceDataService : IXvaInstanceDataService
{
    private readonly IXvaInstanceDataProvider _xvaInstanceDataProvider;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SqlXvaInstanceDataService));

    public SqlXvaInstanceDataService(
        IXvaInstanceDataProvider xvaInstanceDataProvider)
    {
        _xvaInstanceDataProvider = xvaInstanceDataProvider;
    }

    #region IXvaInstanceDataService

    public async Task<XvaInstance?> GetXvaInstanceById(int id)
    {
        XvaInstanceData xvaData = await _xvaInstanceDataProvider.GetAsync(id, CancellationToken.None);
        return Map(xvaData);
    }

    public async Task<IEnumerable<XvaInstance>> GetAllXvaInstances()
    {
        IEnumerable<XvaInstanceData> data = await _xvaInstanceDataProvider.GetAllAsync(CancellationToken.None);
        // Select is deferred: rows are mapped each time the result is enumerated, not here.
        return data.Select(Map);
    }

    public async Task DeleteXvaInstance(int id)
    {
        await _xvaInstanceDataProvider.DeleteAsync(id, CancellationToken.None);
    }

    public async Task UpdateXvaInstance(XvaInstance xvaInstance)
    {
        // Only these six fields are filled in. Any other member of XvaInstanceData keeps its
        // default in the object passed to the provider.
        XvaInstanceData data = new()
        {
            Id = xvaInstance.Id,
            AppVersion = xvaInstance.AppVersion,
            ComponentId = xvaInstance.ComponentId,
            Fqdn = xvaInstance.Fqdn,
            HostName = xvaInstance.HostName,
            IsRunning = xvaInstance.IsRunning,
        };
        await _xvaInstanceDataProvider.UpdateAsync(data, XvaInstanceDataColumns.None, CancellationToken.None);
    }

    public async Task ClearRunningStatus()
    {
        await _xvaInstanceDataProvider.ClearRunningStatusAsync(CancellationToken.None);
    }

    #endregion

    /// <summary>
    /// Copies field by field, so a field added to both models must be added here and in
    /// UpdateXvaInstance to round-trip.
    /// </summary>
    private static XvaInstance Map(XvaInstanceData xvaData)
    {
        return new XvaInstance
        {
            AppVersion = xvaData.AppVersion,
            Fqdn = xvaData.Fqdn,
            HostName = xvaData.HostName,
            Id = xvaData.Id,
            IsRunning = xvaData.IsRunning,
            ComponentId = xvaData.ComponentId,
        };
    }
}
