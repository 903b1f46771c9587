using log4net;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.RestApi.Properties;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// Device provider for device rest endpoints.
    /// </summary>
    /// <seealso cref="Dratavo.DorriRo.Service.Device.RestApi.Providers.IDeviceProvider" />
    public partial class DeviceProvider : IDeviceProvider
    {
        /// <summary>
        /// The MobiControl version where change has been introduced.
        /// </summary>
        private static readonly Version McVersion130 = new(13, 3, 0);

        /// <summary>
        /// The MobiControl version where change has been introduced.
        /// </summary>
        private static readonly Version McVersion140 = new(14, 0, 0);

        /// <summary>
        /// The MobiControl version where change has been introduced.
        /// </summary>
        private static readonly Version McVersion15S = new(15, 6, 0);

        /// <summary>
        /// The MobiControl version where change has been introduced.
        /// </summary>
        private static readonly Version McVersion2024 = new(2024, 0, 0);
        /// <summary>
        /// The MobiControl RemoteControl use MC API message log.
        /// </summary>
        private static readonly string McRAGetApiMessage = "Using MC {0} API for RC {1} (MC version {2}, UseMCPrivateAPIForRC={3})";
        /// <summary>
        /// Log instance
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceProvider));
        /// <summary>
        /// The platform mappings in the Agent API
        /// </summary>
        private static readonly Dictionary<string, string> Platforms = new()
        {
            { "2", "WindowsCE" },
            { "3", "Apple" },
            { "4", "Android" },
            { "5", "WindowsDesktop" },
            { "6", "AndroidPlus" },
            { "7", "Scanner" },
            { "8", "WindowsPhone" },
            { "9", "Blackberry" },
            { "10", "Printer" },
            { "11", "WindowsRuntime" },
            { "12", "Linux" },
            { "13", "Tizen" }
        };

        /// <summary>
        /// The platform version mappings in the Agent API
        /// </summary>
        private static readonly Dictionary<string, string> PlatformVersions = new()
        {
            { "WindowsDesktop10RS1", "WindowsDesktop" }
        };

        /// <summary>
        /// Validates the parameters for device pagination
        /// </summary>
        /// <param name="skip">The number of records to skip</param>
        /// <param name="take">The number of records to retrieve</param>
        /// <param name="mcConnectionId">The connection id</param>
        /// <param name="includedList">The list of connection ids to retrieve devices from</param>
        /// <exception cref="Dratavo.DorriRo.Framework.Core.InvalidInputException"></exception>
        private void ValidateGetDevicesParameters(int? skip, int? take, int? mcConnectionId, ref IEnumerable<string> includedList)
        {
            // A null skip or take compares as false here, so null values pass these range checks
            // and only negative or over-limit values throw.
            if (skip < 0)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.GetDevicesPaginationInvalidInput, "skip", skip));
            }

            if (take < 0)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.GetDevicesPaginationInvalidInput, "take", take));
            }

            // The upper bound is inclusive: a take equal to DeviceTakeResultsMax is accepted.
            if (take > DeviceServiceConfig.DeviceTakeResultsMax)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.GetDevicesMaximumTakeExceeded, DeviceServiceConfig.DeviceTakeResultsMax));
            }

            // Paging without a connection is rejected: skip or take is accepted only together with
            // a connection id, because paging applies to a single connection.
            if (!mcConnectionId.HasValue)
            {
                if (skip.HasValue || take.HasValue)
                {
                    throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, Resources.GetDevicesPaginationNullMcConnectionId));
                }
            }

            if (mcConnectionId.HasValue)
            {
                // An id that resolves to no connection is treated as bad input rather than an
                // empty result.
                if (GetMConnection(mcConnectionId) is null)
                {
                    throw new InvalidInputException(Resources.InvalidMcConnectionId);
                }

                // When a connection id is given, only that id's string survives in the included
                // list; a null list stays null. The filter is deferred, so it runs when the caller
                // enumerates the list.
                includedList = includedList?.Where(n => n == mcConnectionId.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets the default mc private service client.
        /// </summary>
        private IMcPrivateService GetDefaultMcPrivateServiceClient()
        {
            var privateService = mobiControlClientProvider.GetDefaultMcPrivateServiceClient().GetAwaiter().GetResult();

            // A session cookie is applied only when the client carries no cookies yet and the
            // caller's identity has a session id claim; otherwise the client is returned as
            // obtained.
            if (privateService.Connection.Cookies.Count == 0 &&
                Identity.IsNotNull() &&
                Identity.HasSessionIdClaim())
            {
                // Any failure while fetching or applying the session id, including one wrapped by
                // Result, is logged and surfaced as a SecurityException so the caller sees an
                // authorization failure instead of the underlying error.
                try
                {
                    var mcSessionId = sessionService.GetMobiControlSessionId(Identity).Result;
                    privateService.ApplySessionId(mcSessionId);
                }
                catch
                {
                    Log.Error("No valid default MobiControl session cookie found in the current session");
                    throw new SecurityException();
                }
            }
            return privateService;
        }

        private IMcPublicService GetPublicClientForConnectionId(int connectionId, string authToken = null)
        {
            // get the mc service
            var publicService = GetMcPublicServiceClient(connectionId);
            if (publicService != null)
            {
                // An empty or null token leaves the client's existing authorization untouched.
                if (authToken != null && !string.IsNullOrEmpty(authToken))
                {
                    // apply the token to the header
                    publicService.Connection.ApplyToken(authToken);
                }

                // return the mc service
                return publicService;
            }
            // Null means no public client was available for this connection id.
            return null;
        }

        private IMcPrivateService GetPrivateClientForConnectionId(int connectionId, string authToken = null)
        {
            // The public client with the caller's token is used first to read OAuth user info; the
            // private client depends on the session id that call returns.
            var publicService = GetPublicClientForConnectionId(connectionId, authToken);
            if (publicService != null)
            {
                var mcUserInfo = publicService.GetOAuthUserInfo().Result;
                IMcPrivateService privateService = null;
                // if the user has a session, create a private service
                if (mcUserInfo != null && mcUserInfo.IsNotNull() && !string.IsNullOrEmpty(mcUserInfo.McSessionId))
                {
                    privateService = GetMcPrivateServiceClient(connectionId);
                    // The session id is applied in cookie form, name=value, with invariant culture
                    // so the format does not depend on the server locale.
                    privateService?.ApplySessionId(string.Format(CultureInfo.InvariantCulture, "{0}={1}", "MCSessionId", mcUserInfo.McSessionId));
                }
                else
                {
                    Log.Info($"Device search was not executing: no MC Session Id.");
                }
                // return the mc service
                return privateService;
            }
            return null;
        }

        /// <summary>
        /// Gets the default mc public service client.
        /// </summary>
        private IMcPublicService GetDefaultMcPublicServiceClient(string authToken)
        {
            var publicService = mobiControlClientProvider.GetDefaultMcPublicServiceClient().GetAwaiter().GetResult();
            // A token is applied only when the client has none yet and the identity carries a
            // session id claim, so an already authorized client is reused as is.
            if (!publicService.Connection.HasToken &&
                Identity.IsNotNull() &&
                Identity.HasSessionIdClaim())
            {
                try
                {
                    var publicAccessToken = sessionService.GetDefaultMobiControlAccessToken(Identity, authToken).Result;
                    publicService.Connection.ApplyToken(publicAccessToken);
                }
                catch
                {
                    Log.Error("No valid default MobiControl token found in the current session");
                    throw new SecurityException();
                }
            }
            return publicService;
        }

        private IMcPublicService GetDefaultMcPublicServiceClientNoLicenseCheck(string authToken)
        {
            var publicService = mobiControlClientProvider.GetDefaultMcPublicServiceClientNoLicenseCheck().GetAwaiter().GetResult();
            // Same token rule as the licensed client above; only the way the client is obtained
            // differs.
            if (!publicService.Connection.HasToken &&
                Identity.IsNotNull() &&
                Identity.HasSessionIdClaim())
            {
                try
                {
                    var publicAccessToken = sessionService.GetDefaultMobiControlAccessToken(Identity, authToken).Result;
                    publicService.Connection.ApplyToken(publicAccessToken);
                }
                catch
                {
                    Log.Error("No valid default MobiControl token found in the current session");
                    throw new SecurityException();
                }
            }
            return publicService;
        }

        /// <summary>
        /// Gets the mConnection for provided connectionId.
        /// </summary>
        /// <param name="connectionId">The connection Id.</param>
        private McConnectionModel GetMConnection(int? connectionId) =>
            mobiControlClientProvider.GetMConnection(connectionId)
                .GetAwaiter().GetResult();

        /// <summary>
        /// Gets the mc public service client for the specified connection id using adapter or new connection depending on multiconnection.
        /// </summary>
        private IMcPublicService GetMcPublicServiceClient(int? connectionId) =>
            mobiControlClientProvider.GetMcPublicServiceClient(connectionId, false)
                .GetAwaiter().GetResult();

        /// <summary>
        /// Gets the mc public service client for the specified connection id using adapter or new connection depending on multiconnection.
        /// </summary>
        private IMcPublicService GetMcPublicServiceNoLicenseCheck(int? connectionId) =>
            mobiControlClientProvider.GetMcPublicServiceNoLicenseCheck(connectionId)
                .GetAwaiter().GetResult();

        /// <summary>
        /// Gets the mc private service client for the specified connection id using adapter or new connection depending on multiconnection.
        /// </summary>
        private IMcPrivateService GetMcPrivateServiceClient(int? connectionId) =>
            mobiControlClientProvider.GetMcPrivateServiceClient(connectionId).GetAwaiter().GetResult();

        private bool IsNativeLogOnAccountEnabled()
            => configurationProvider.ReadConfiguration<NativeLogOnConfig>().Enabled;

        private IEnumerable<DeviceModel> ApplyDefaultConnectionFilterIfRequired(IEnumerable<DeviceModel> devices)
        {
            // When native log-on accounts are disabled, only devices of the default connection are
            // kept; with it enabled every connection's devices pass through unfiltered.
            if (!IsNativeLogOnAccountEnabled())
            {
                var defaultConnectionId = mobiControlClientProvider.GetDefaultConnectionId();
                // The filter is deferred, so the default connection id is read now but the devices
                // are compared only when the result is enumerated.
                return devices.Where(device => device.McConnectionId == defaultConnectionId);
            }

            return devices;
        }

        /// <summary>
        /// Walks the group tree depth first: each group is followed directly by all of its
        /// descendants, giving a pre-order flat list. One server call is made per group, so large
        /// trees cost as many round trips as they have groups.
        /// </summary>
        private static async Task<IEnumerable<DeviceGroupModel>> GetDeviceGroupsFromTree(IMcPublicService service, string parentPath)
        {
            var deviceGroupModels = new List<DeviceGroupModel>();
            var subtreeGroupModels = (await service.GetGroupDevicesTree(parentPath)).DeviceGroups;

            // A node without child groups ends that branch of the recursion.
            if (subtreeGroupModels is not null)
            {
                foreach (var subtreeGroupModel in subtreeGroupModels)
                {
                    deviceGroupModels.Add(
                           new DeviceGroupModel
                           {
                               Name = subtreeGroupModel.Name,
                               Path = subtreeGroupModel.Path,
                               DevicesCount = subtreeGroupModel.NumberOfDevices
                           });

                    deviceGroupModels.AddRange(await GetDeviceGroupsFromTree(service, subtreeGroupModel.Path));
                }
            }

            return deviceGroupModels;
        }

        private static StringContent CreateJsonHttpContentForDevice(bool partial, string deviceId)
        {
            // ExpandoObject lets the two body shapes differ: a partial request serializes as
            // {"ConnectionProfile":null,"Mode":null}, otherwise as {"DeviceId":"<id>"}.
            dynamic connProfile = new ExpandoObject();
            if (partial)
            {
                // Null members are written explicitly because Newtonsoft.Json keeps null values by
                // default.
                connProfile.ConnectionProfile = null;
                connProfile.Mode = null;
            }
            else
            {
                connProfile.DeviceId = deviceId;
            }
            var requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(connProfile);

            return new StringContent(requestJson, Encoding.UTF8, "application/json");
        }
    }
}
