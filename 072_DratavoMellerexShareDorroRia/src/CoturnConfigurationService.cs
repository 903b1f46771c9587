/*
 * Supplies per-user ICE server settings by loading a server list from a remote HTTP service,
 * caching it in memory and deriving time-limited credentials for each user.
 * FetchIceServersConfigurationFromDratavoServiceLock fills the cache behind a semaphore, calling
 * getIceServerConfigFromDratavoServiceAsync only when the entry is missing or a forced refresh
 * removes it. GetLocalCachedIceServersConfiguration only reads the cache: on a miss it starts a
 * fetch without waiting for it and returns an empty list. For servers that carry a shared key,
 * credentials are computed on each read from the cached key, the user id and a configured
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities.Services;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Share.DorroRia
{
    public class CoturnConfigurationService : ICoturnConfigurationProviderService, ICoturnConfigurationFetcherService
    {
        /// <summary>
        /// Initial and maximum count of 1, so only one refresh runs at a time. Callers that wait
        /// then find the entry already filled by the first caller.
        /// </summary>
        private readonly SemaphoreSlim _updateConfigurationLock = new SemaphoreSlim(1, 1);
        private readonly MellerexServiceConfiguration _serviceConfiguration;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IMemoryCache _memoryCache;
        private readonly ILogger<CoturnConfigurationService> _logger;
        private readonly IOptionsMonitor<CoturnConfigLifeTimeConfiguration> _cacheConfigLifeTime;
        private readonly ISettingsDataProvider _settingsDataProvider;

        /// <summary>
        /// The whole server list is stored as a single cache entry under this key.
        /// </summary>
        private const string IceServerCacheKey = "IceServers";

        /// <summary>
        /// Matches JSON property names regardless of case when the service response is
        /// deserialized.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true
        };


        public CoturnConfigurationService(ILogger<CoturnConfigurationService> logger,
            IHttpClientFactory clientFactory,
            ISettingsDataProvider settingsDataProvider,
            IOptions<MellerexServiceConfiguration> serviceConfigurationOptions,
            IOptionsMonitor<CoturnConfigLifeTimeConfiguration> cacheConfigLifeTime,
            IMemoryCache memoryCache)
        {
            _logger = logger;
            _serviceConfiguration = serviceConfigurationOptions.Value;
            _clientFactory = clientFactory;
            _settingsDataProvider = settingsDataProvider;
            _cacheConfigLifeTime = cacheConfigLifeTime;
            _memoryCache = memoryCache;
        }

        public List<IceServerSettingContract> GetLocalCachedIceServersConfiguration(string userId)
        {
            var iceServers = _memoryCache.Get<List<IceServerConfiguration>>(IceServerCacheKey);

            if (iceServers != null && iceServers.Count > 0)
            {
                // Credentials are built on every call rather than cached, so each caller gets an
                // expiry counted from the moment of the call.
                return getValidIceServerSettingForUser(userId, iceServers);
            }
            else
            {
                //We are doing below, just to make sure, we will be in good state as soon as possible. Need only trigger
                FetchIceServersConfigurationFromDratavoServiceLock(forceUpdate: false);

                return new List<IceServerSettingContract>();
            }
        }

        public async Task<List<IceServerConfiguration>> FetchIceServersConfigurationFromDratavoServiceLock(bool forceUpdate)
        {
            try
            {
                await _updateConfigurationLock.WaitAsync();
                if (forceUpdate)
                {
                    // Removing the entry forces GetOrCreateAsync below to run its factory and call
                    // the remote service again.
                    _memoryCache.Remove(IceServerCacheKey);
                }

                _logger.LogDebug("Starting fetching coturn Config");
                // The factory runs only when the key is absent. Because the semaphore is held, at
                // most one factory call is in progress at a time.
                var iceServers = await _memoryCache.GetOrCreateAsync<List<IceServerConfiguration>>(IceServerCacheKey,
                    async entry =>
                    {
                        var coturnConfig = await getIceServerConfigFromDratavoServiceAsync();
                        if (coturnConfig != null && coturnConfig.Any())
                        {
                            // The expiry follows the configured shared-key lifetime, for example 2
                            // days = 172800 seconds.
                            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(getEpirationTimeInSec());
                        }
                        else
                        {
                            _logger.LogError($"Failed to get valid coturn config");
                        }

                        return coturnConfig;
                    });
                // A null or empty result is still stored by GetOrCreateAsync, so it is removed
                // here to make the next call retry instead of serving a failed fetch.
                if (iceServers == null || !iceServers.Any())
                {
                    _memoryCache.Remove(IceServerCacheKey);
                }
                _logger.LogDebug("Fetching coturn Config == DONE");
                return iceServers;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to get ICE Servers configuration: got exception: {ex}", ex);
            }
            finally
            {
                _updateConfigurationLock.Release();
            }

            // Reached only when an exception was caught above; the caller receives an empty list,
            // not null.
            return new List<IceServerConfiguration>();
        }

        private (string, string) getUserIceServerCredential(string userName, string sharedKey, int ttl)
        {
            // Username format is expiry:userId. For example, with Unix time 1000000 and an 18 hour
            // lifetime (64800 seconds), a user "alice" gets "1064800:alice".
            var expirationTime = DateTimeOffset.Now.ToUnixTimeSeconds() + getClientCredentialExpirationTimeInSec();
            var allocatedUserName = expirationTime + ":" + userName;
            string result;
            using (var hmacSha1 = new HMACSHA1(Encoding.UTF8.GetBytes(sharedKey)))
            {
                // The password is the Base64 HMAC-SHA1 of that username, keyed with the server's
                // shared key, so a server holding the same key can check it without a stored
                // account.
                result = Convert.ToBase64String(hmacSha1.ComputeHash(Encoding.UTF8.GetBytes(allocatedUserName)));
            }
            return (allocatedUserName, result);
        }

        private async Task<List<IceServerConfiguration>> getIceServerConfigFromDratavoServiceAsync()
        {
            var iceServerConfigs = new List<IceServerConfiguration>();
            _logger.LogInformation($"Start Fetching ICE Server config from DRATAVO service");
            var client = _clientFactory.CreateClient();

            var mcLicenseDetails = await _settingsDataProvider.GetMcLicenseDetails();
            if (mcLicenseDetails == null)
            {
                // Without license details nothing is requested. The null result leads the caller
                // to drop the cache entry.
                return null;
            }
            // Basic authentication built from the registration code and installation id, joined by
            // a colon.
            var base64credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(mcLicenseDetails.McRegistrationCode + ":" + mcLicenseDetails.McInstallationId));

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64credentials);

            HttpResponseMessage response = null;
            try
            {
                response = await client.GetAsync(_serviceConfiguration.MellerexServiceUri);
                // 401 and 403 are logged and return an empty list without throwing. Other error
                // codes throw in EnsureSuccessStatusCode, are caught below, and also yield the
                // empty list.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    _logger.LogError($"Failed to get ICE Server config from mellerex service, status code = {response.StatusCode}");
                    return iceServerConfigs;
                }

                response.EnsureSuccessStatusCode();
                var contents = await response.Content.ReadAsStringAsync();
                var iceServers = JsonSerializer.Deserialize<List<IceServerConfiguration>>(contents, _jsonSerializerOptions);
                // If the body is the JSON literal null, ToList throws on the null source. The
                // catch below then returns the empty list.
                iceServerConfigs = iceServers.ToList();
                _logger.LogInformation($"Initializing ice server config successfully ended, number of servers : {iceServerConfigs.Count}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Failed to initializing ice servers with exception: {ex}");
            }
            finally
            {
                response?.Dispose();
                // Each fetch creates its own client and disposes it along with the response.
                client.Dispose();
            }

            return iceServerConfigs;
        }


        private double getEpirationTimeInSec()
        {
            var now = DateTime.UtcNow.ToLocalTime();
            int coturnKeyLivelinessInDay = _cacheConfigLifeTime.CurrentValue.CoturnSharedKeyLifeTimeInDay == 0 ? 2 : _cacheConfigLifeTime.CurrentValue.CoturnSharedKeyLifeTimeInDay;
            // Subtracting now from now plus N days gives N × 86400 seconds. A configured value of
            // 0 falls back to 2 days.
            return (now.AddDays(coturnKeyLivelinessInDay) - now).TotalSeconds;
        }
        private double getClientCredentialExpirationTimeInSec()
        {
            var now = DateTime.UtcNow.ToLocalTime();
            int clientCrdLife = _cacheConfigLifeTime.CurrentValue.ClientCredentialLifeTimeInHour == 0 ? 18 : _cacheConfigLifeTime.CurrentValue.ClientCredentialLifeTimeInHour;
            // A configured value of 0 falls back to 18 hours, which is 64800 seconds.
            return (now.AddHours(clientCrdLife) - now).TotalSeconds;
        }

        private List<IceServerSettingContract> getValidIceServerSettingForUser(string userId, List<IceServerConfiguration> iceServerConfigurations)
        {
            var iceServerSettingsForUser = new List<IceServerSettingContract>();
            foreach (var iceServer in iceServerConfigurations)
            {
                if (string.IsNullOrEmpty(iceServer.Key))
                {
                    // Servers without a shared key are returned with only their URL, and username
                    // and password left at their default values.
                    iceServerSettingsForUser.Add(new IceServerSettingContract(new List<string> { iceServer.Url }, username: default, passwd: default));
                }
                else
                {
                    var (allocatedUsername, allocatedCrd) = getUserIceServerCredential(userId, iceServer.Key, iceServer.Ttl);
                    iceServerSettingsForUser.Add(new IceServerSettingContract(new List<string> { iceServer.Url }, allocatedUsername, allocatedCrd));
                }
            }

            return iceServerSettingsForUser;
        }
    }
}
