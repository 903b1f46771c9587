/*
 * Client for the MobiControl server's private REST API, built on BasicConnection. The constructor
 * maps endpoint keys to relative paths, and each call posts to one key, checks the status with
 * EnsureSuccessStatusCode, then reads the body. ApplySessionId stores a session string and adds it
 * as a cookie on the connection; GetPermissions applies its own session before posting. Device
 * search runs the caller-supplied license check first and throws if it fails.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;

using log4net;

using Newtonsoft.Json;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.MobiControl.Models;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Helpers;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Client {
	[ExcludeFromCodeCoverage]
	public class McPrivateServiceClient : BasicConnection, IMcPrivateService {
		static readonly ILog _log = LogManager.GetLogger(typeof(McPrivateServiceClient));
		/// <summary>
		/// Last string passed to ApplySessionId, in "name=value" form; GetSessionId returns the
		/// default value until ApplySessionId has run.
		/// </summary>
		string _sessionId = default!;
		/// <summary>
		/// Evaluated on every GetDevicesByName call, not once at construction, so a license change
		/// takes effect on the next search.
		/// </summary>
		readonly Func<bool> _checkLicenseFunc;

		public override bool IsLocalService => false;

		public McPrivateServiceClient(IRestApiConfig config, Func<bool> checkLicenseFunc) {
			_checkLicenseFunc = checkLicenseFunc;

			// Endpoint names here are the keys the methods below pass to HttpPostAsync, so
			// renaming one means changing its call too; for example, key "GetPermissionsAsync"
			// posts to DeviceManagement/GetRemoteControlPermissions.
			IRestApiConfig mcRestApiConfig = new RestApiConfigModel() {
				Name = "MobiControl",
				BaseUri = "https://localhost/",
				CertificatePath = string.Empty,
				CertificateSerialNumber = string.Empty,
				ApiEndPoints = new List<IEndPointConfig>() {
					new EndPointConfigElement() { Name = "RemoteControlData", Path = "DeviceManagement/GetRemoteControlSharedDataHtml5" },
					new EndPointConfigElement() { Name = "GetPermissionsAsync", Path = "DeviceManagement/GetRemoteControlPermissions" },
					new EndPointConfigElement() { Name = "SearchDevices", Path = "Device/SearchDevices" },
					new EndPointConfigElement() { Name = "LdapConnectionString", Path = "LdapConnection/GetAll" },
					new EndPointConfigElement() { Name = "GetLicenseInfo", Path = "Activation/GetLicenseInfo" },
					new EndPointConfigElement() { Name = "GetAuthorization", Path = "Authorization/GetAuthorization" }
				},
				IsUntrustedCertificate = false,
				PortNumber = 443
			};

			InitConnectionWithDefaults(config, mcRestApiConfig);
			Connection.DefaultHeadersDictionary.Add("x-requested-with", new string[] { nameof(McPrivateServiceClient) });
		}

		/// <summary>
		/// Always throws; callers must use the public service client for health checks.
		/// </summary>
		public override Task<HealthCheckResult> HealthCheck(params string[] parameters) =>
			throw new NotSupportedException("For the MobiControl Health check use Public Service client");

		public async Task<McLdapConnectionRoot> GetLdapConnections() {
			_log.TraceBegin();
			//Since the REST API doesn't require a request model, it needs to be set to an empty JSON object {}
			//Otherwise you get an exception saying the REST API requires a request object.
			var content = new StringContent("{}", Encoding.UTF8, "application/json");
			var response = await Connection.HttpPostAsync("LdapConnectionString", content, null, null);
			EnsureSuccessStatusCode(response);
			var directoryDetails = await response.Content.ReadAsAsync<McLdapConnectionRoot>();
			_log.TraceEnd();
			return directoryDetails;
		}

		public async Task<McLicenseInfo> GetLicenseInfo() {
			_log.TraceBegin();
			//Since the REST API doesn't require a request model, it needs to be set to an empty JSON object {}
			//Otherwise you get an exception saying the REST API requires a request object.
			var content = new StringContent("{}", Encoding.UTF8, "application/json");
			var response = await Connection.HttpPostAsync("GetLicenseInfo", content, null, null);
			EnsureSuccessStatusCode(response);
			var licenseInfo = await response.Content.ReadAsAsync<McLicenseInfo>();
			_log.TraceEnd();
			return licenseInfo;
		}

		public async Task<McAuthorization> GetAuthorizationInfo() {
			_log.TraceBegin();
			// Unlike the LDAP and license calls, no "{}" body is sent here.
			var response = await Connection.HttpPostAsync("GetAuthorization");
			EnsureSuccessStatusCode(response);
			var authInfo = await response.Content.ReadAsAsync<McAuthorization>();
			_log.TraceEnd();
			return authInfo;
		}

		public async Task<string> GetRemoteControlData(HttpContent content) {
			_log.TraceBegin();
			var response = await Connection.HttpPostAsync("RemoteControlData", content);
			EnsureSuccessStatusCode(response);
			var connectedHostName = Connection.ApiClient.HttpClient.BaseAddress.Authority;
			var ipAddress = ResolveHostname.ResolveHostnameToIPAddress(connectedHostName);
			var port = Connection.ApiClient.HttpClient.BaseAddress.Port;
			_log.InfoFormat("Connected to Display Service Address: {0} with IP address: {1} on port: {2}", connectedHostName, ipAddress, port);
			// The body is returned as a raw string, not deserialized.
			var remoteControlData = await response.Content.ReadAsStringAsync();
			_log.TraceEnd();
			return remoteControlData;
		}

		public async Task<McPage<McSearchResultItem>> GetDevicesByName(McSearchDevicesRequest content) {
			_log.TraceBegin();
			// A failed license check throws PublicSecurityException before any request is sent.
			ValidateLicense();
			var response = await Connection.HttpPostJsonAsync("SearchDevices", content, null, null);
			EnsureSuccessStatusCode(response);
			var returnValue = await response.Content.ReadAsAsync<McPage<McSearchResultItem>>();
			_log.TraceEnd();
			return returnValue;
		}

		public async Task<RCPermissions> GetPermissions(string sessionId, string deviceId) {
			_log.TraceBegin();
			// The session is formatted and applied before the request, so a malformed session
			// throws here without contacting the server.
			ApplySessionId(sessionId.FormatMobiControlSessionCookie());
			StringContent content = new StringContent(JsonConvert.SerializeObject(new McPermissionsModel() {
				DeviceId = deviceId
			}), Encoding.UTF8, "application/json");
			var response = await Connection.HttpPostAsync("GetPermissionsAsync", content);
			EnsureSuccessStatusCode(response);
			var rcRetValue = await response.Content.ReadAsAsync<RCPermissionsResponse>();
			_log.TraceEnd();
			// Only the nested permissions object is returned, not the whole response.
			return rcRetValue.RemoteControlPermissions;
		}

		public void ApplySessionId(string sessionIdStr) {
			// Stored before parsing, so the format error message can show it; a malformed value
			// stays in _sessionId even though ParseSessionId then throws.
			_sessionId = sessionIdStr ?? throw new ArgumentNullException(nameof(sessionIdStr));
			ParseSessionId(sessionIdStr);
		}

		public string GetSessionId() => _sessionId;

		void ParseSessionId(string sessionIdStr) {
			// "sid=abc" splits into two parts and passes; "a=b=c" gives three and "=abc" gives one
			// (empty entries are dropped), and both throw.
			var parts = sessionIdStr.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

			if (parts.Length != 2) {
				var errorMsg = string.Format(CultureInfo.InvariantCulture, "Session ID Cookie is not correctly formatted: {0}", _sessionId);
				_log.Warn(errorMsg);
				throw new InvalidOperationException(errorMsg);
			}

			// The cookie domain is the host of the configured BaseUri, "localhost" with the
			// constructor's default.
			var uri = new Uri(Connection.RestApiConfig.BaseUri);
			var cookie = CookieHelper.MakeCookie(name: parts[0], value: parts[1], domain: uri.Host);
			Connection.Cookies.Add(cookie);
		}

		void ValidateLicense() {
			var validLicense = _checkLicenseFunc();
			if (!validLicense) {
				throw new PublicSecurityException("License check failed");
			}
		}
	}
}
