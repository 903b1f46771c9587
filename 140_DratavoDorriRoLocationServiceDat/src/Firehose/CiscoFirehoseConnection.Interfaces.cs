/*
 * Declares the firehose contracts: a per-DataProvider connection that is started with a
 * cancellation token, reports whether it is active and is disposed asynchronously; a factory that
 * builds one per provider; and a converter that publishes an EventRecord under a provider id.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

[SuppressMessage("ReSharper", "CheckNamespace")]
interface ICiscoFirehoseConnection : IAsyncDisposable
{
    bool IsActive { get; }

    DataProvider DataProvider { get; }

    Task StartAsync(CancellationToken cancellationToken);
}

interface ICiscoFirehoseConnectionFactory
{
    ICiscoFirehoseConnection Create(DataProvider dataProvider);
}

interface ICiscoFirehoseConverter
{
    Task ConvertAndPublish(EventRecord update, Guid dataProviderId, CancellationToken token);
}
