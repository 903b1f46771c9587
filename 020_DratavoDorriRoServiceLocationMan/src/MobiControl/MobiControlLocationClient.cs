/*
 * Sends MobiControl device Locate actions and creates, reads, updates and tests webhooks and their
 * basic credentials over the REST connection inherited from McPublicServiceClient. The constructor
 * gives the base class a table of named endpoint paths, and every method then calls Connection by
 * endpoint name rather than by URL. Locate cuts the device list to a configured maximum, tells a
 * live view session when one is given, and posts the devices in batches. Each webhook method sends
 * one request and reads the response body; GetWebhook alone returns null on a failed status
 * instead of checking it.
 */
using System.Net.Http;

using log4net;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

using Dratavo.MobiControl.Webhooks.Web.Contracts;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

namespace Dratavo.DorriRo.Service.LocationManager.Api.MobiControl;

internal sealed class MobiControlLocationClient : McPublicServiceClient, IMobiControlLocationClient
{
    /// <summary>
    /// Each name here must match a Name entry in Endpoints, because requests look up their path by
    /// this name.
    /// </summary>
    internal const string MultiDeviceActionsEndpoint = "MultiDeviceAction";
    internal const string GetWebhookEndpoint = "GetWebhook";
    internal const string CreateWebhookEndpoint = "CreateWebhook";
    internal const string UpdateWebhookEndpoint = "UpdateWebhook";
    internal const string TestWebhookEndpoint = "TestWebhook";
    internal const string CreateWebhookCredentialEndpoint = "CreateWebhookCredential";
    internal const string UpdateWebhookCredentialEndpoint = "UpdateWebhookCredential";
    /// <summary>
    /// Placed in the nested Action object of the multi-device request body.
    /// </summary>
    internal const string LocateActionString = "Locate";

    /// <summary>
    /// Read through CurrentValue at each use, so changes to MaxNumberOfDevices and MaxBatchSize
    /// apply to the next Locate call.
    /// </summary>
    private readonly IOptionsMonitor<MobiControlLocateConfig> _mobiControlLocateConfig;
    /// <summary>
    /// Used only by Locate, to tell a live view session that its device list was cut.
    /// </summary>
    private readonly ILiveViewSessionStorage _sessionStorage;

    /// <summary>
    /// Built anew on each access because the property is expression-bodied; the constructor reads
    /// it once in its base call. Paths holding {0} belong to the endpoints whose methods pass a
    /// referenceId: get webhook, update webhook and update credential.
    /// </summary>
    private static List<IEndPointConfig> Endpoints =>
    [
        new EndPointConfigElement
        {
            Name = GetWebhookEndpoint,
            Path = "api/webhooks/{0}",
        },
        new EndPointConfigElement
        {
            Name = CreateWebhookEndpoint,
            Path = "api/webhooks",
        },
        new EndPointConfigElement
        {
            Name = UpdateWebhookEndpoint,
            Path = "api/webhooks/{0}",
        },
        new EndPointConfigElement
        {
            Name = TestWebhookEndpoint,
            Path = "api/webhooks/test",
        },
        new EndPointConfigElement
        {
            Name = CreateWebhookCredentialEndpoint,
            Path = "api/webhookCredentials/basic",
        },
        new EndPointConfigElement
        {
            Name = UpdateWebhookCredentialEndpoint,
            Path = "api/webhookCredentials/basic/{0}",
        },
        new EndPointConfigElement
        {
            Name = MultiDeviceActionsEndpoint,
            Path = "api/devices/actions",
        },
    ];

    private static readonly ILog Log = LogManager.GetLogger(typeof(MobiControlLocationClient));

    public MobiControlLocationClient(int mcInstanceId,
                                     Version mcVersion,
                                     IRestApiConfig config,
                                     Func<bool> checkLicenseFunc,
                                     IMemoryCache memoryCache,
                                     IOptionsMonitor<MobiControlLocateConfig> mobiControlLocateConfig,
                                     ILiveViewSessionStorage sessionStorage)
        : base(mcInstanceId, mcVersion, config, checkLicenseFunc, memoryCache, Endpoints)
    {
        _mobiControlLocateConfig = mobiControlLocateConfig;
        _sessionStorage = sessionStorage;
    }

    /// <summary>
    /// An empty list logs a warning and returns without any request. A list over the limit is cut,
    /// not rejected, and a failed batch is logged without throwing.
    /// </summary>
    public async Task Locate(IEnumerable<string> deviceIds, int? sessionId = null)
    {
        Log.TraceBegin();

        // Reuses the array when the caller passed one, so the sequence is enumerated only once.
        var devices = deviceIds as string[] ?? deviceIds.ToArray();

        if (devices.IsNullOrEmpty())
        {
            Log.Warn("No devices to locate");
            return;
        }

        // With MaxNumberOfDevices 20 and 25 devices, the session (if any) is notified and only the
        // first 20 devices are located.
        if (devices.Length > _mobiControlLocateConfig.CurrentValue.MaxNumberOfDevices)
        {
            if (sessionId is not null)
            {
                // The session is told before the list is cut, and the locate still runs for the
                // devices that fit.
                _sessionStorage.Send(sessionId.Value, LiveViewPayload.GetTooManyDevicesToLocatePayload(sessionId.Value, _mobiControlLocateConfig.CurrentValue.MaxNumberOfDevices));
            }

            Log.Warn("Max number of devices exceeded.");
            devices = devices.Take(_mobiControlLocateConfig.CurrentValue.MaxNumberOfDevices).ToArray();
        }

        // Chunk yields batches of MaxBatchSize with a shorter last one: 20 devices with
        // MaxBatchSize 8 give 8, 8 and 4. MaxBatchSize must be positive, or Chunk throws.
        var batches = devices.Chunk(_mobiControlLocateConfig.CurrentValue.MaxBatchSize);
        foreach (var batch in batches)
        {
            var msg = new
            {
                DeviceIds = batch,
                Action = new
                {
                    Action = LocateActionString,
                },
            };

            // The response is disposed at the end of each batch, like the webhook calls below.
            using var result = await Connection.HttpPostJsonAsync(MultiDeviceActionsEndpoint, msg);

            // A failed batch is only logged, so later batches are still sent and the caller sees
            // no error.
            if (!result.IsSuccessStatusCode)
            {
                Log.ErrorFormat("Locate action failed for {0}, with StatusCode: {1}.", string.Join(", ", batch), result.StatusCode);
            }
        }

        Log.TraceEnd();
    }

    /// <summary>
    /// Unlike the other webhook calls, this one does not pass the response through
    /// EnsureSuccessStatusCode; any non-success status gives null, and the body is read only on
    /// success.
    /// </summary>
    public async Task<WebhookSummary?> GetWebhook(string referenceId, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpGetAsync(GetWebhookEndpoint, null, referenceId);

        var result = response.IsSuccessStatusCode
                         ? await response.Content.ReadAsAsync<WebhookSummary>(cancellationToken)
                         : null;

        Log.TraceEnd();
        return result;
    }

    public async Task<WebhookSummary?> CreateWebhook(Webhook webhook, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpPostJsonAsync(CreateWebhookEndpoint, webhook, null, null);
        // The body is read only after this status check; the response is disposed when the method
        // returns.
        BasicConnection.EnsureSuccessStatusCode(response);

        var result = await response.Content.ReadAsAsync<WebhookSummary>(cancellationToken);

        Log.TraceEnd();
        return result;
    }

    public async Task<WebhookSummary?> UpdateWebhook(string referenceId, Webhook webhook, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpPutJsonAsync(UpdateWebhookEndpoint, webhook, null, referenceId);
        BasicConnection.EnsureSuccessStatusCode(response);

        var result = await response.Content.ReadAsAsync<WebhookSummary>(cancellationToken);

        Log.TraceEnd();
        return result;
    }

    public async Task<BasicCredentialSummary?> CreateWebhookCredential(BasicCredential credential, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpPostJsonAsync(CreateWebhookCredentialEndpoint, credential, null, null);
        BasicConnection.EnsureSuccessStatusCode(response);

        var result = await response.Content.ReadAsAsync<BasicCredentialSummary>(cancellationToken);

        Log.TraceEnd();
        return result;
    }

    public async Task<BasicCredentialSummary?> UpdateWebhookCredential(string referenceId, BasicCredential credential, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpPutJsonAsync(UpdateWebhookCredentialEndpoint, credential, null, referenceId);
        BasicConnection.EnsureSuccessStatusCode(response);

        var result = await response.Content.ReadAsAsync<BasicCredentialSummary>(cancellationToken);

        Log.TraceEnd();
        return result;
    }

    /// <summary>
    /// Returns the boolean the server sends in the response body, not the HTTP status.
    /// </summary>
    public async Task<bool> TestWebhook(Webhook webhook, CancellationToken cancellationToken)
    {
        Log.TraceBegin();

        using var response = await Connection.HttpPostJsonAsync(TestWebhookEndpoint, webhook, null, null);
        BasicConnection.EnsureSuccessStatusCode(response);

        var result = await response.Content.ReadAsAsync<bool>(cancellationToken);

        Log.TraceEnd();
        return result;
    }
}
