using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Newtonsoft.Json;
using Polly;
using ContractsDeviceGroupModel = Dratavo.DorriRo.Service.Contracts.Device.DeviceGroupModel;

namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    // Types the DeviceProvider pieces use and no part holds.
    internal sealed partial class DeviceInfo
    {
        public DeviceSource Source => DeviceSource;

        /// <summary>MC connection id carried in an SA device id (0 for a plain MC device id).</summary>
        public int DatasourceId => DeviceId.GetDeviceExternalIdentity()?.McConnectionId ?? 0;

        public string DeviceIdWithPrefix => DeviceId;
    }

    internal interface IMcSessionConnectionKey
    {
        int SessionId { get; }

        int ConnectionId { get; }
    }

    internal sealed record McSessionConnectionKey(int SessionId, int ConnectionId) : IMcSessionConnectionKey;

    /// <summary>Search criteria sources of the device server's private search (McSearchDevicesRequest.CriteriaSource is an int).</summary>
    internal static class CriteriaSource
    {
        public const int All = 1;

        public const int CustomData = 2;

        public const int AllAndCustomData = All | CustomData;
    }

    internal sealed class MCUri
    {
        public string Uri { get; set; }
    }

    internal sealed class DeviceExtraData
    {
        public long RequestTimeout { get; set; }
    }

    internal sealed class ResponseErrors
    {
        public string ErrorCode { get; set; }
    }

    internal sealed class ResponseModel<T>
    {
        public T Result { get; set; }

        public ResponseErrors Errors { get; set; }
    }

    internal enum PlatformFamily
    {
        WindowsCE = McDevicePlatform.WindowsCE,
        Android = McDevicePlatform.Android,
        Android_Rugged = McDevicePlatform.AndroidPlus,
    }

    internal static class DeviceFamilyIds
    {
        /// <summary>The MC platforms named by the device families; unknown names are skipped.</summary>
        public static IEnumerable<McDevicePlatform> GetMcDevicePlatforms(IEnumerable<string> deviceFamilies)
            => (deviceFamilies ?? Enumerable.Empty<string>())
                .Select(f => Enum.TryParse<McDevicePlatform>(f, true, out var p) ? p : McDevicePlatform.NotSpecified)
                .Where(p => p != McDevicePlatform.NotSpecified)
                .Distinct()
                .ToList();
    }

    internal static class ResilientCallProvider
    {
        public static Task<T> ExecutePolicyAsync<T>(PolicyBuilder<T> policy, Func<Task<T>> call)
            => policy.RetryAsync(3).ExecuteAsync(call);
    }

    internal static class DeviceGroupModelExtensions
    {
        public static IEnumerable<ContractsDeviceGroupModel> ToDeviceGroupModel(IEnumerable<McDeviceGroupModel> groups)
            => (groups ?? Enumerable.Empty<McDeviceGroupModel>()).Select(g => new ContractsDeviceGroupModel
            {
                Icon = g.Icon,
                Kind = g.Kind,
                Name = g.Name,
                Path = g.Path,
                ReferenceId = g.ReferenceId
            }).ToList();
    }

    internal sealed class McDeviceGroupsTree
    {
        public IEnumerable<McDeviceGroupsTreeItem> DeviceGroups { get; set; }
    }

    internal sealed class McDeviceGroupsTreeItem
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public int? NumberOfDevices { get; set; }
    }
}

namespace Dratavo.DorriRo.Service.Device.RestApi
{
    using Dratavo.DorriRo.Service.Device.RestApi.Models;

    /// <summary>Calls to the device server the provider pieces make and the clients lack.</summary>
    internal static class McServiceCalls
    {
        /// <summary>The child groups of a path; the device server's group list gives no device count.</summary>
        public static async Task<McDeviceGroupsTree> GetGroupDevicesTree(this IMcPublicService service, string parentPath)
            => new McDeviceGroupsTree
            {
                DeviceGroups = (await service.GetDeviceGroupsAsync(parentPath) ?? Enumerable.Empty<McDeviceGroupModel>())
                    .Select(g => new McDeviceGroupsTreeItem { Name = g.Name, Path = g.Path }).ToList()
            };

        public static async Task<IEnumerable<McDeviceGroupModel>> GetDeviceGroups(this IMcPublicService service, string parentPath, int timeoutInMillisecs)
        {
            var call = service.GetDeviceGroupsAsync(parentPath);
            if (await Task.WhenAny(call, Task.Delay(timeoutInMillisecs)) != call)
            {
                throw new TimeoutException($"Device groups of '{parentPath}' not received within {timeoutInMillisecs} ms.");
            }

            return await call;
        }

        public static async Task<ResponseModel<DeviceExtraData>> GetDeviceExtraData(this IMcPublicService service, string mcDeviceId, string mcSessionId)
        {
            using var response = await service.Connection.HttpGetAsync("Device", null, mcDeviceId + "/extraData");
            return await ReadExtraData(response);
        }

        public static async Task<ResponseModel<DeviceExtraData>> GetDeviceExtraData(this IMcPrivateService service, string mcDeviceId, string mcSessionId)
        {
            service.ApplySessionId(mcSessionId.FormatMobiControlSessionCookie());
            using var response = await service.Connection.HttpGetAsync("Device", null, mcDeviceId + "/extraData");
            return await ReadExtraData(response);
        }

        private static async Task<ResponseModel<DeviceExtraData>> ReadExtraData(HttpResponseMessage response)
            => new ResponseModel<DeviceExtraData>
            {
                Result = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<DeviceExtraData>(await response.Content.ReadAsStringAsync()) : null,
                Errors = response.IsSuccessStatusCode ? null : new ResponseErrors { ErrorCode = ((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };
    }
}
