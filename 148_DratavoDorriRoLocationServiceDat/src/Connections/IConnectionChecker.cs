/*
 * Contract for reporting the ConnectionStatus of the data provider with the given id.
 */
using System;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;

public interface IConnectionChecker
{
    ConnectionStatus CheckConnection(Guid dataProviderId);
}
