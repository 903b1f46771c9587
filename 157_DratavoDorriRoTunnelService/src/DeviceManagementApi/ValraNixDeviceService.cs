using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Tunnel.Service.DeviceManagementApi
{
    /// <summary>
    /// REST client of the device service for a signed-in user: the user's auth cookie goes with
    /// every call, and the MobiControl tokens in the "hd-mc-tokens" header.
    /// </summary>
    public sealed class ValraNixDeviceService : IDeviceService, IDeviceRemoteControlService, IDisposable
    {
        private const string McTokensHeaderName = "hd-mc-tokens";
        private readonly HttpClient _client;

        private ValraNixDeviceService(Cookie authCookie)
        {
            _client = new HttpClient { BaseAddress = new Uri(string.Format(DeviceServiceUrl, authCookie.Domain)) };
            _client.DefaultRequestHeaders.Add("Cookie", $"{authCookie.Name}={authCookie.Value}");
        }

        /// <summary>
        /// Gets or sets the device service address; {0} is replaced by the auth cookie's domain.
        /// </summary>
        public static string DeviceServiceUrl { get; set; } = "https://{0}/sotixsight/device/";

        public IConnection Connection => null;

        public static IDeviceService GetDeviceServiceClient(Cookie authCookie)
        {
            return new ValraNixDeviceService(authCookie ?? throw new ArgumentNullException(nameof(authCookie)));
        }

        public Task<DeviceModel> GetDevice(string deviceId) => GetDevice(deviceId, false, false);

        public Task<DeviceModel> GetDevice(string deviceId, bool isForRc, bool isAssumedRole)
            => Get<DeviceModel>($"{Uri.EscapeDataString(deviceId)}?isForRc={isForRc}&isAssumedRole={isAssumedRole}", null);

        public Task<RemoteControlPermissionsModel> GetRemoteControlPermissions(string deviceId, IDictionary<string, string> mcTokens)
            => Get<RemoteControlPermissionsModel>($"{Uri.EscapeDataString(deviceId)}/permissions", mcTokens);

        public Task<RemoteControlModel> RemoteControl(string deviceId, IDictionary<string, string> mcTokens)
            => Get<RemoteControlModel>($"{Uri.EscapeDataString(deviceId)}/rc", mcTokens);

        public Task<IEnumerable<DeviceModel>> GetDevices(IEnumerable<string> deviceIds = null, int? mcConnectionId = null, IEnumerable<string> mcDeviceIds = null, string searchText = null,
            IEnumerable<string> connectionIds = null, IEnumerable<string> excludeIds = null, string order = null, int? skip = null, int? take = null)
            => throw new NotSupportedException();

        public Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes) => throw new NotSupportedException();

        public Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest) => throw new NotSupportedException();

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// A device or answer the service does not find (404) gives null; other failures throw.
        /// </summary>
        private async Task<T> Get<T>(string path, IDictionary<string, string> mcTokens)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            if (mcTokens != null)
                request.Headers.Add(McTokensHeaderName, JsonConvert.SerializeObject(mcTokens));

            using var response = await _client.SendAsync(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
                return default;

            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
