using System.Globalization;
using System.Net;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Takes a device's snapshot from the device server of its connection: each section is read through the server's
/// public API with the caller's token for that connection (from mcTokens, keyed by connection id, else the session's).
/// </summary>
internal class SnapshotAcquisitionProvider : ISnapshotAcquisitionProvider
{
    private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(SnapshotAcquisitionProvider));
    private readonly IMobiControlClientProvider _clients;
    private readonly ISessionService _sessions;
    private readonly IHttpContextAccessor _http;

    public SnapshotAcquisitionProvider(IMobiControlClientProvider clients, ISessionService sessions, IHttpContextAccessor http)
    {
        _clients = clients;
        _sessions = sessions;
        _http = http;
    }

    public async Task<SnapshotModel> GetDeviceSnapshotFromMobiControlAsync(DeviceModel deviceModel, Dictionary<string, string> mcTokens, string? assumeRoleTokenId = null)
    {
        var connectionId = deviceModel.McConnectionId ?? _clients.GetDefaultConnectionId();
        var client = await _clients.GetMcPublicServiceClient(connectionId);
        string token = null;
        mcTokens?.TryGetValue(connectionId.ToString(CultureInfo.InvariantCulture), out token);
        if (string.IsNullOrEmpty(token) && _http?.HttpContext?.User?.Identity is { } identity)
        {
            token = await _sessions.GetMobicontrolAccessTokenByConnectionId(identity, connectionId, assumeRoleTokenId);
        }

        if (!string.IsNullOrEmpty(token))
        {
            client.Connection.ApplyToken(token);
        }

        var snapshot = new SnapshotModel
        {
            DeviceId = deviceModel.DeviceId,
            DeviceName = deviceModel.DeviceName,
            McDeviceId = deviceModel.McDeviceId,
            McConnectionId = connectionId,
            Family = deviceModel.Family,
            SnapshotDate = DateTime.UtcNow,
        };
        foreach (var (key, read) in Sections(client, deviceModel))
        {
            try
            {
                var data = await read(deviceModel.McDeviceId);
                if (!string.IsNullOrEmpty(data) && JToken.Parse(data) is JContainer section)
                {
                    snapshot.Sections[key] = ToSection(key, section);
                }
            }
            catch (RestRequestException ex) when (ex.StatusCode is not (HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden))
            {
                // A section the server does not hold for this kind of device is left out of the snapshot.
                s_log.Warn($"Snapshot section {key} of device {deviceModel.McDeviceId} could not be read: {ex.Message}");
            }
        }

        return snapshot;
    }

    private static IEnumerable<(string Key, Func<string, Task<string>> Read)> Sections(IMcPublicService client, DeviceModel device)
    {
        yield return (SnapshotSections.Details, client.GetDeviceFullDetails);
        yield return (SnapshotSections.Profiles, client.GetDeviceProfiles);
        yield return (SnapshotSections.Rules, client.GetDeviceRules);
        yield return (SnapshotSections.Configuration, client.GetDeviceConfigs);
        yield return (SnapshotSections.Applications, client.GetDeviceApplications);
        yield return (SnapshotSections.ProvisioningProfiles, client.GetDeviceProvProfiles);
        yield return (SnapshotSections.Certificates, client.GetDeviceCertificates);
        yield return (SnapshotSections.ContentFiles, client.GetContentFiles);
        yield return (SnapshotSections.Notes, client.GetDeviceNotes);
        yield return (SnapshotSections.Quarantine, client.GetQuarantineFiles);
        yield return (SnapshotSections.Packages, client.GetPackages);
        yield return (SnapshotSections.CustomAttributes, client.GetDeviceCustomAttributes);
        yield return (SnapshotSections.HealthAttestation, client.GetHealthAttestation);
        if (device.Family == "Apple")
        {
            yield return (SnapshotSections.SoftwareUpdates, client.GetAppleSoftwareUpdates);
        }
        else if (device.Family == "Linux")
        {
            yield return (SnapshotSections.SoftwareUpdates, client.GetLinuxSoftwareUpdates);
        }
    }

    /// <summary>
    /// An object answer gives the section's properties, a list answer its rows.
    /// </summary>
    private static SnapshotSection ToSection(string key, JContainer data)
    {
        var section = new SnapshotSection { Key = key, DisplayName = key };
        if (data is JObject properties)
        {
            section.Properties = ToProperties(properties);
        }
        else if (data is JArray rows)
        {
            section.Rows = rows.OfType<JObject>().Select(ToProperties).ToList();
        }

        return section;
    }

    private static Dictionary<string, SnapshotProperty> ToProperties(JObject data) => data.Properties().ToDictionary(
        property => property.Name,
        property => new SnapshotProperty { Key = property.Name, DisplayName = property.Name, Value = property.Value is JValue value ? value.Value : property.Value });
}
