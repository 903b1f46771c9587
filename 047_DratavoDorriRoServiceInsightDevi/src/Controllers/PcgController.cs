/*
 * Builds agent install packages for Android, Windows, Linux and a Windows video agent, uploads
 * each package to every requested instance, and records what was deployed; the other endpoints
 * hand version lists and connection or proxy settings from PcgService back as raw content. Each
 * package path gathers binaries from PcgService and applies a helpdesk token to the account
 * service's connection. It may add a chat agent, then builds a DeploySvr ini line and turns the
 * proxy JSON into command lines. It then fills a DataWrapper, has EngineWrapper produce the
 * package bytes, and uploads those bytes per instance with the session's access tokens. The token
 * is applied before GetChatConfig is called, so that call runs under the helpdesk identity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core;
using CoreWrapper = Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core.DataWrapper;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    /// <summary>
    /// Every action sits under the "pcg" route and is left out of API explorer output; the
    /// authorization attributes cover all actions, so no action checks access itself.
    /// </summary>
    [Route("pcg")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("BuildAgent")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class PcgController: ApiControllerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PcgController));
        private readonly EngineWrapper _pcgEngine;
        private readonly PcgService _pcgService;
        /// <summary>
        /// Kept from the injected principal and passed both to helpdesk token generation and to the
        /// session service when access tokens are fetched.
        /// </summary>
        private readonly ClaimsIdentity _identity;
        private readonly IAccountService _accountService;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly IMcInstanceProvider _mcInstanceProvider;
        private readonly ISessionService _sessionService;
        
        public PcgController(
            EngineWrapper engine,
            PcgService pcgService,
            ClaimsPrincipal principal,
            IAccountService accountService,
            ITokenGenerator tokenGenerator,
            IMcInstanceProvider mcInstanceProvider,
            ISessionService sessionService)
        {
            _pcgEngine = engine;
            _pcgService = pcgService;
            // The "as" cast gives null instead of throwing when the principal's identity is not a
            // ClaimsIdentity, so _identity can be null.
            _identity = principal.Identity as ClaimsIdentity;
            _accountService = accountService;
            _tokenGenerator = tokenGenerator;
            _mcInstanceProvider = mcInstanceProvider;
            _sessionService = sessionService;
        }

        /// <summary>
        /// Picks the package path from pcgInfo.os. Enum.TryParse takes a member name or any integer
        /// string, so "Android" or its numeric value reaches the Android path. An integer that
        /// names no member still parses and falls to the BadRequest arm, while text that is
        /// neither, such as "mac", throws ArgumentException.
        /// </summary>
        [HttpPost]
        [Route("package")]
        public async Task<IActionResult> PostAsync([FromBody][Required] PcgInfo pcgInfo)
        {
            if (pcgInfo is null)
            {
                throw new ArgumentNullException(nameof(pcgInfo));
            }
            
            if (!Enum.TryParse(pcgInfo.os, out AgentOS osType))
            {
                throw new ArgumentException($"Invalid os format: {pcgInfo.os} (integer value expected)", nameof(pcgInfo));
            }

            // Each arm yields a Task<IActionResult>, and the default arm wraps BadRequest in a
            // completed task so that one await below serves every case.
            var result = osType switch
            {
                AgentOS.Android => PostAndroidPackage(pcgInfo),
                AgentOS.Windows => PostWindowsPackage(pcgInfo),
                AgentOS.Linux => PostLinuxPackage(pcgInfo),
                _ => Task.FromResult<IActionResult>(BadRequest("Unknown package OS: " + pcgInfo.os))
            };
            return await result;
        }

        [HttpGet]
        [Route("versions")]
        
        public IActionResult GetAgentVersions()
        {
            // The service's string goes back unchanged as the response body.
            string agentVersionsResponseString = _pcgService.GetAgentVersions();
            return Content(agentVersionsResponseString);
        }

        [HttpGet]
        [Route("agentconfig")]
        
        public IActionResult GetAgentConnectConfig()
        {
            string agentConnectConfigResponseString = _pcgService.GetAgentConnectConfig();
            return Content(agentConnectConfigResponseString);
        }

        [HttpPost]
        [Route("agentconfig")]
        public IActionResult SetAgentConnectConfig([FromBody][Required] InputData inputData)
        {
            // The bound InputData is serialized again with Newtonsoft, so the service receives
            // JSON text shaped by Newtonsoft's default settings, not the object itself.
            var inputDataJson = JsonConvert.SerializeObject(inputData);
            _pcgService.SetAgentConnectionConfig(inputDataJson);
            return Ok();
        }

        [HttpGet]
        [Route("agentconfig/proxyconfig/{platformType}")]
        public IActionResult GetAgentConnectProxyConfig(string platformType)
        {
            // platformType is passed on exactly as it appears in the URL segment.
            string agentConnectProxyConfigResponseString = _pcgService.GetAgentConnectProxyConfig(platformType);
            return Content(agentConnectProxyConfigResponseString);
        }

        [HttpPost]
        [Route("package/xva")]
        public async Task<IActionResult> GenerateXvaPackageAsync([FromBody][Required] PcgInfo pcgInfo)
        {
            // Unlike PostAsync, a null body gives a logged 400 instead of an exception, and no OS
            // is parsed because the video agent path is Windows only.
            if (pcgInfo is null)
            {
                Logger.Warn("PcgInfo is null");
                return BadRequest();
            }
            
            return await PostXvaPackage(pcgInfo);
        }

        [HttpGet]
        [Route("versions/xva")]
        public async Task<IActionResult> GetVideoAgentVersionsAsync()
        {
            // Video agent versions are only looked up for Windows.
            var xvaVersionsResponseString = await _pcgService.GetVideoAgentVersionsAsync(AgentOS.Windows);
            return Content(xvaVersionsResponseString);
        }

        [HttpGet]
        [Route("agentconfig/xva")]
        public IActionResult GetVideoAgentConnectConfig()
        {
           // Returns the service's connection configuration text for the video agent as the body,
           // unchanged.
           string xvaConnectResponseString =  _pcgService.GetVideoAgentConnectConfig();
           return Content(xvaConnectResponseString);
        }

        /// <summary>
        /// Packages a single installer named from the agent version; agentVersion "5.1" gives the
        /// entry "SetupDratavoDorriRoVideoAgent-5.1.exe". The token is applied here even though
        /// this path makes no account service call after it.
        /// </summary>
        private async Task<IActionResult> PostXvaPackage(PcgInfo pcgInfo)
        {
            // add 'xsightvideoagent'
            var mcAgentFiles = new Dictionary<string, byte[]>
            {
                {
                    $"SetupDratavoDorriRoVideoAgent-{pcgInfo.agentVersion}.exe",
                    _pcgService.GetVideoAgentInstaller(pcgInfo.agentVersion, AgentOS.Windows)
                }
            };

            // generate helpdesk user token
            var helpdeskToken = _tokenGenerator.GenerateHelpDeskToken(_identity);

            // fetch helpdesk user info
            ((IBasicConnection)_accountService).Connection.ApplyToken(helpdeskToken);

            // proxy configurations
            var proxyIniSection = new StringBuilder();
            // publicAddresses goes into the ini text as is; the ASCII encoding below turns any
            // non-ASCII character into '?'.
            proxyIniSection.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);
            var iniData = Encoding.ASCII.GetBytes(proxyIniSection.ToString());
            var proxyConfiguration = new StringBuilder();
            // "windows" is the same proxy key the other Windows path builds from AgentOS.Windows.
            // ConvertProperties appends to the builder it receives and returns it, so the
            // reassignment keeps the same instance.
            proxyConfiguration = ConvertProperties(_pcgService.GetAgentProxyConfig("Windows".ToLowerInvariant()), proxyConfiguration);
            // Version joins the two numbers with a dot, so agentVersion "5.1" and wrapVersion "3"
            // give "5.1.3". The chat agent is excluded and no certificates are attached.
            var wrapper = new CoreWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniData,
                Binaries = mcAgentFiles,
                Version = pcgInfo.agentVersion + "." + pcgInfo.wrapVersion, 
                PackageName = "DorriRo Video Agent",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = false,
                ProxyConfig = proxyConfiguration.ToString()
            };
            // The engine returns the package as a byte array, and that one array is reused for
            // every upload below.
            var file = _pcgEngine.CreateXvaWindowsPackage(wrapper);

            // The logged name matches the file name used in the uploads.
            Logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                            "xsightvideoagent.pcg", file.Length, wrapper.Version, wrapper.WrapVersion);

            /*
               Send new XVA package to all proto drivers
            */
            var mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);
            // Token keys become invariant-culture strings, so key 12 becomes "12". If the session
            // service returns null, the null-conditional keeps flatMcAccessTokens null and that
            // null goes to every upload.
            var flatMcAccessTokens = mcTokens?.ToDictionary(
                entry => entry.Key.ToString(CultureInfo.InvariantCulture),
                entry => entry.Value);

            // One upload task is started per connection id and all run concurrently. An empty id
            // list uploads nothing and still returns 200. If any upload faults, WhenAll rethrows
            // after all tasks finish, and Ok is not reached.
            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UploadPackage));

            return Ok();

            // Uploads the same package under both Windows platform types, then records the
            // deployment; the record for an instance is written only after both of its uploads
            // have completed without error.
            async Task UploadPackage(int mcInstanceId)
            {
                await _mcInstanceProvider.UploadPackage("WindowsDesktop", "xsightvideoagent.pcg", file, flatMcAccessTokens, mcInstanceId);
                await _mcInstanceProvider.UploadPackage("WindowsPhone", "xsightvideoagent.pcg", file, flatMcAccessTokens, mcInstanceId);

                _pcgService.SetXvaPcgInfo(
                    pcgInfo.description,
                    pcgInfo.agentVersion,
                    mcInstanceId,
                    pcgInfo.publicAddresses,
                    AgentOS.Windows);
            }
        }
        /// <summary>
        /// Same flow as the video agent path, but it may add a chat agent APK and attaches the
        /// primary root certificates.
        /// </summary>
        private async Task<IActionResult> PostAndroidPackage(PcgInfo pcgInfo)
        {
            var mcAgentFiles = new Dictionary<string, byte[]>
            {
                { "DorriRoAgent-" + pcgInfo.agentVersion + ".apk", _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Android) }
            };

            // generate helpdesk user token
            var helpdeskToken = _tokenGenerator.GenerateHelpDeskToken(_identity);

            // fetch helpdesk user info
            ((IBasicConnection)_accountService).Connection.ApplyToken(helpdeskToken);

            // check if we want to include the chat agent
            var chatConfig = await _accountService.GetChatConfig();
            // The chat agent is added only when the request asks for it and the server has chat or
            // SR enabled; IsEnabled false, IsSrEnabled true and IncludeChatAgent true still give
            // true.
            var includeChatAgent = (chatConfig.IsEnabled || chatConfig.IsSrEnabled) && pcgInfo.IncludeChatAgent;
            var latestChatAgentVersion = string.Empty;

            if (includeChatAgent)
            {
                var chatAgentVersionsJson = _pcgService.GetChatAgentVersions(AgentOS.Android);
                // The versions JSON is read as an array of string maps, and only the first entry's
                // "versionName" is used.
                var chatAgentVersions = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(chatAgentVersionsJson);
                if (chatAgentVersions.Length > 0)
                {
                    // we order the versions from the proto environment, so the first element will be the latest version
                    chatAgentVersions[0].TryGetValue("versionName", out latestChatAgentVersion);
                    // If "versionName" is absent, TryGetValue leaves the version null and no chat
                    // APK is added, while includeChatAgent keeps its value for the wrapper and for
                    // SetPcgInfo.
                    if (!string.IsNullOrEmpty(latestChatAgentVersion))
                    {
                        mcAgentFiles.Add("DorriRoChatAgent-" + latestChatAgentVersion + ".apk", _pcgService.GetChatAgentApk(latestChatAgentVersion, AgentOS.Android));
                    }
                }
            }

            // Only the Android package carries certificates. The Select below is lazy, so CertData
            // is read when the engine enumerates it.
            var certificates = await _mcInstanceProvider.GetPrimaryRootCertificates();

            var iniSection = new StringBuilder();
            iniSection.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);
            var iniData = Encoding.ASCII.GetBytes(iniSection.ToString());
            // proxy configurations
            var proxyConfiguration = new StringBuilder();
            proxyConfiguration = ConvertProperties(_pcgService.GetAgentProxyConfig(AgentOS.Android.ToString().ToLower()), proxyConfiguration);
            // The reconnect intent follows the proxy lines only when at least one proxy property
            // was written; an empty JSON object leaves the builder empty and adds no intent.
            if (proxyConfiguration.Length > 0)
            {
                proxyConfiguration.AppendLine("sendintent -b \"intent://net.dratavo.dorriro#Intent;action=reconnect;component=net.dratavo.dorriro/.receivers.ServiceCommandReceiver;end\"");
            }
            var wrapper = new CoreWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniData,
                Binaries = mcAgentFiles,
                Version = pcgInfo.agentVersion + "." + pcgInfo.wrapVersion,
                PackageName = "DorriRo Agent",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                CertData = certificates.Select(cert => cert.CertData),
                IncludeChatAgent = includeChatAgent,
                ProxyConfig = proxyConfiguration.ToString()
            };
            // Produces the Android package bytes from the wrapper; this array is logged and then
            // uploaded to each instance.
            var file = _pcgEngine.CreateAndroidPackage(wrapper);

            Logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                    "dorriro.pcg", file.Length, wrapper.Version, wrapper.WrapVersion);

            /*
               Send new DorriRo package to all proto drivers
            */
            var mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);
            // Turns the session's token keys into invariant-culture strings, as in the video agent
            // path; a null result stays null.
            var flatMcAccessTokens = mcTokens?.ToDictionary(
                                                   entry => entry.Key.ToString(CultureInfo.InvariantCulture),
                                                   entry => entry.Value);

            // Starts one upload per connection id and runs them together; a fault in any upload is
            // rethrown after all finish, so Ok is not reached.
            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UploadPackage));

            return Ok();

            // Android packages go up once, under the "AndroidPlus" platform type. The recorded
            // chat version is null whenever the chat agent was not requested or allowed.
            async Task UploadPackage(int mcInstanceId)
            {
                await _mcInstanceProvider.UploadPackage("AndroidPlus", "dorriro.pcg", file, flatMcAccessTokens, mcInstanceId);
                _pcgService.SetPcgInfo(
                    pcgInfo.description,
                    pcgInfo.agentVersion,
                    includeChatAgent ? latestChatAgentVersion : null,
                    mcInstanceId,
                    pcgInfo.publicAddresses,
                    AgentOS.Android);
            }
        }
        /// <summary>
        /// Follows the Android flow with a Windows executable and a Windows chat agent, uploads the
        /// package under two platform types, and attaches no certificates.
        /// </summary>
        private async Task<IActionResult> PostWindowsPackage(PcgInfo pcgInfo)
        {
            var mcAgentFiles = new Dictionary<string, byte[]>
            {
                {
                    "DorriRoWindowsAgent-" + pcgInfo.agentVersion + ".exe",
                    _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Windows)
                }
            };

            // generate helpdesk user token
            var helpdeskToken = _tokenGenerator.GenerateHelpDeskToken(_identity);

            // fetch helpdesk user info
            ((IBasicConnection)_accountService).Connection.ApplyToken(helpdeskToken);

            var applyIcon = FeatureToggles.IsEnabled("XCALogs");

            // check if we want to include the chat agent
            var chatConfig = await _accountService.GetChatConfig();
            var includeChatAgent = (chatConfig.IsEnabled || chatConfig.IsSrEnabled) && pcgInfo.IncludeChatAgent;
            var latestChatAgentVersion = string.Empty;

            if (includeChatAgent)
            {
                // Asks for the Windows chat agent versions; as on Android, only the first entry's
                // "versionName" is used.
                var chatAgentVersionsJson = _pcgService.GetChatAgentVersions(AgentOS.Windows);
                var chatAgentVersions = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(chatAgentVersionsJson);
                if (chatAgentVersions.Length > 0)
                {
                    // we order the versions from the proto environment, so the first element will be the latest version
                    chatAgentVersions[0].TryGetValue("versionName", out latestChatAgentVersion);
                    if (!string.IsNullOrEmpty(latestChatAgentVersion))
                    {
                        // The chat installer is added beside the agent under its own version, so
                        // both executables go into one package.
                        mcAgentFiles.Add("DorriRoWindowsChatAgent-" + latestChatAgentVersion + ".exe", _pcgService.GetChatAgentApk(latestChatAgentVersion, AgentOS.Windows));
                    }
                }
            }

            var iniSection = new StringBuilder();
            iniSection.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);
            var iniData = Encoding.ASCII.GetBytes(iniSection.ToString());
            // proxy configurations
            var proxyConfiguration = new StringBuilder();
            proxyConfiguration = ConvertProperties(_pcgService.GetAgentProxyConfig(AgentOS.Windows.ToString().ToLower()), proxyConfiguration);
            // The package name reflects the chat choice: with the chat agent it reads "DorriRo
            // Windows Agent and Chat".
            var wrapper = new CoreWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniData,
                Binaries = mcAgentFiles,
                Version = pcgInfo.agentVersion + "." + pcgInfo.wrapVersion,
                PackageName = $"DorriRo Windows Agent{(includeChatAgent ? " and Chat" : string.Empty)}",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = includeChatAgent,
                ProxyConfig = proxyConfiguration.ToString()
            };
            // Produces the Windows package bytes, which are logged and then shared by every upload
            // below.
            var file = _pcgEngine.CreateWindowsPackage(wrapper);

            Logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                "xsightwindowsagent.pcg", file.Length, wrapper.Version, wrapper.WrapVersion);

            /*
                Send new DorriRo package to all proto drivers
             */
            var mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);
            var flatMcAccessTokens = mcTokens?.ToDictionary(
                entry => entry.Key.ToString(CultureInfo.InvariantCulture),
                entry => entry.Value);

            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UploadPackage));

            return Ok();

            async Task UploadPackage(int mcInstanceId)
            {
                // The same bytes go to both Windows platform types for each instance before the
                // deployment is recorded.
                await _mcInstanceProvider.UploadPackage("WindowsDesktop", "xsightwindowsagent.pcg", file, flatMcAccessTokens, mcInstanceId);
                await _mcInstanceProvider.UploadPackage("WindowsPhone", "xsightwindowsagent.pcg", file, flatMcAccessTokens, mcInstanceId);

                _pcgService.SetPcgInfo(
                    pcgInfo.description,
                    pcgInfo.agentVersion,
                    includeChatAgent ? latestChatAgentVersion : null,
                    mcInstanceId,
                    pcgInfo.publicAddresses,
                    AgentOS.Windows);
            }
        }
        /// <summary>
        /// The simplest path: one .deb binary, no chat agent, no proxy configuration, no
        /// certificates and no creation log.
        /// </summary>
        private async Task<IActionResult> PostLinuxPackage(PcgInfo pcgInfo)
        {
            var mcAgentFiles = new Dictionary<string, byte[]>
            {
                {
                    "DorriRoLinuxAgent-" + pcgInfo.agentVersion + ".deb",
                    _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Linux)
                }
            };

            // generate helpdesk user token
            var helpdeskToken = _tokenGenerator.GenerateHelpDeskToken(_identity);

            // fetch helpdesk user info
            ((IBasicConnection)_accountService).Connection.ApplyToken(helpdeskToken);

            var iniSection = new StringBuilder();
            iniSection.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);

            var iniData = Encoding.ASCII.GetBytes(iniSection.ToString());
            // ProxyConfig is left unset here, unlike the other package paths.
            var wrapper = new CoreWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniData,
                Binaries = mcAgentFiles,
                Version = pcgInfo.agentVersion + "." + pcgInfo.wrapVersion,
                PackageName = "DorriRo Linux Agent",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = false
            };
            // Produces the Linux package bytes, which are uploaded to each requested instance
            // below.
            var file = _pcgEngine.CreateLinuxPackage(wrapper);

            /*
                Send new DorriRo package to all proto drivers
             */
            var mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);
            // Turns token keys into invariant-culture strings; a null token result stays null for
            // every upload.
            var flatMcAccessTokens = mcTokens?.ToDictionary(
                entry => entry.Key.ToString(CultureInfo.InvariantCulture),
                entry => entry.Value);

            // Runs one upload per connection id concurrently; an empty list still returns 200.
            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UploadPackage));

            return Ok();

            async Task UploadPackage(int mcInstanceId)
            {
                // Linux packages are uploaded once, under the "Linux" platform type.
                await _mcInstanceProvider.UploadPackage("Linux", "xsightlinuxagent.pcg", file, flatMcAccessTokens, mcInstanceId);

                // The chat version is always null for Linux because that package never includes
                // the chat agent.
                _pcgService.SetPcgInfo(
                    pcgInfo.description,
                    pcgInfo.agentVersion,
                    null,
                    mcInstanceId,
                    pcgInfo.publicAddresses,
                    AgentOS.Linux);
            }
        }

        /// <summary>
        /// Writes one "writeprivateprofstring Dorriro" line per top-level JSON property. The text
        /// must parse as JSON, or JsonDocument.Parse throws JsonException, and its root must be an
        /// object, or EnumerateObject throws InvalidOperationException.
        /// </summary>
        private StringBuilder ConvertProperties(string jsonString, StringBuilder proxyConfiguration)
        {
            // The document owns the parsed data; each value is turned into text inside the loop,
            // before disposal at the end of the method.
            using var document = JsonDocument.Parse(jsonString);
            var data = document.RootElement;
            foreach(var p in data.EnumerateObject())
            {
                // Booleans are mapped to lowercase text because a boolean JsonElement prints as
                // "True" or "False". Strings print without quotes, and nested objects or arrays
                // print as their raw JSON text.
                object value = p.Value.ValueKind switch
                {
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    _ => p.Value,
                };
                // Each property becomes one command line, e.g. {"Host":"p1","Enabled":true} gives
                // "writeprivateprofstring Dorriro Host p1" and "writeprivateprofstring Dorriro
                // Enabled true". An empty object appends nothing, leaving the builder empty.
                proxyConfiguration.AppendLine("writeprivateprofstring Dorriro " + p.Name + " " + value?.ToString());
            }
            // Returns the builder it was given, now holding the appended lines.
            return proxyConfiguration;
        }
    }
}
