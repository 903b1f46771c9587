/*
 * Streams events for one data provider from a gRPC firehose and passes each one to the converter.
 * StartAsync opens the channel and attaches the API key as call metadata. It then reads the
 * response stream until it ends or is cancelled, converting and publishing events one at a time.
 * The cancellation source and channel are shared with the dispose methods. Disposing cancels the
 * stream and shuts the channel down.
 */
using System.Diagnostics.CodeAnalysis;

using Grpc.Core;
using Grpc.Net.Client;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

//This is covered in the Integration tests
[ExcludeFromCodeCoverage(Justification =
    "Actual GRPC connection is for integration testing. Actual logic is in ICiscoFirehoseConverter")]
internal sealed class CiscoFirehoseConnection : ICiscoFirehoseConnection, IAsyncDisposable, IDisposable
{
    private readonly ICiscoFirehoseConverter _converter;
    /// <summary>
    /// Set by StartAsync and set back to null by Dispose.
    /// </summary>
    private GrpcChannel? _channel;
    /// <summary>
    /// Linked to the caller's token, so either the caller or DisposeAsync can stop the stream.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    public DataProvider DataProvider { get; }

    public CiscoFirehoseConnection(DataProvider dataProvider, ICiscoFirehoseConverter converter)
    {
        DataProvider = dataProvider;
        _converter = converter;
    }

    /// <summary>
    /// False before StartAsync, after cancellation, and after Dispose, which nulls the source.
    /// </summary>
    public bool IsActive => _cancellationTokenSource is { IsCancellationRequested: false };

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        _channel = GrpcChannel.ForAddress(DataProvider.Credentials[CredentialType.UrlAddress].Key);

        var client = new Firehose.FirehoseClient(_channel);
        var metadata = new Metadata
        {
            { "X-API-Key", DataProvider.Credentials[CredentialType.UrlAddress].Secret }
        };

        var streamingCall = client.GetEvents(new EventsStreamRequest(), metadata, cancellationToken: _cancellationTokenSource.Token);
        using (streamingCall)
        {
            // The next event is read only after the previous one has finished publishing, so
            // events are handled strictly in stream order.
            while (await streamingCall.ResponseStream.MoveNext())
            {
                await _converter.ConvertAndPublish(streamingCall.ResponseStream.Current, DataProvider.Id, _cancellationTokenSource.Token);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_cancellationTokenSource is { IsCancellationRequested: false })
        {
            // Cancelling first ends the pending MoveNext in StartAsync before the channel is shut
            // down.
            await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);
        }

        if (_channel is { State: not ConnectivityState.Shutdown })
        {
            await _channel.ShutdownAsync().ConfigureAwait(false);
        }

        // Dispose nulls both fields, so calling it again does nothing.
        Dispose();
    }

    public void Dispose()
    {
        _channel?.Dispose();
        _channel = null;
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }
}
