/*
 * Exposes endpoints under "pcg" that build agent packages and read or write agent connection
 * settings through PcgService. A package request's os field selects the Windows, Android or Linux
 * builder, and a separate xva route builds the Windows video agent. Each builder loads the agent
 * binary from PcgService, and the Windows and Android builders may add a chat agent. Each then
 * writes a one-line DeploySvr INI, adds proxy commands where the builder sets them, and passes a
 * DataWrapper to EngineWrapper to get the package bytes. The package is then uploaded concurrently
 * to every id in mcConnectionIds with access tokens from the session service, and its details are
 * recorded per instance. The identity taken from the injected principal drives both the help-desk
 * token applied to the account connection and that token lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using PcgGenerator.Server.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Exceptions;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.RestApi.Core.Swagger;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Service.Contracts;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.Insight.DeviceAnalysis.Api.Models;
using Dratavo.Insight.DeviceAnalysis.Api.Providers;
using Dratavo.Insight.DeviceAnalysis.Core.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    /// <summary>
    /// Every route here needs an authenticated caller who passes the license check and holds the
    /// "BuildAgent" general access, and is left out of API explorer output.
    /// </summary>
    [Route("pcg")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("BuildAgent")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class PcgController : ApiControllerBase
    {
        /// <summary>
        /// Shared by all controller instances; it logs each created Windows, Android and xva
        /// package and a null xva request body.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PcgController));

        /// <summary>
        /// Turns a filled DataWrapper into the final package bytes, with one Create method per
        /// target.
        /// </summary>
        private readonly EngineWrapper _engine;
        private readonly PcgService _pcgService;
        private readonly ClaimsIdentity _identity;
        /// <summary>
        /// Its Connection gets a freshly generated help-desk token in each package builder, before
        /// any account call such as GetChatConfig.
        /// </summary>
        private readonly IAccountService _accountService;
        private readonly ITokenGenerator _tokenGenerator;
        /// <summary>
        /// Supplies root certificates for Android packages and receives every package upload, one
        /// call per instance id and platform name.
        /// </summary>
        private readonly IMcInstanceProvider _mcInstanceProvider;
        private readonly ISessionService _sessionService;

        public PcgController(EngineWrapper engine, PcgService pcgService, ClaimsPrincipal principal, IAccountService accountService, ITokenGenerator tokenGenerator, IMcInstanceProvider mcInstanceProvider, ISessionService sessionService)
        {
            _engine = engine;
            _pcgService = pcgService;
            _accountService = accountService;
            _tokenGenerator = tokenGenerator;
            _mcInstanceProvider = mcInstanceProvider;
            _sessionService = sessionService;
            // The as-cast yields null when the principal's identity is not a ClaimsIdentity, and
            // that null is passed on unchanged to the token generator and session service.
            _identity = principal.Identity as ClaimsIdentity;
        }

        [HttpPost]
        [Route("package")]
        public async Task<IActionResult> PostAsync([FromBody][Required]PcgInfo pcgInfo)
        {
            if (pcgInfo == null)
            {
                throw new ArgumentNullException(nameof(pcgInfo));
            }

            // Enum.TryParse accepts a member name or integer text, and an integer matching no
            // member, such as "99", still parses and falls to the default branch.
            if (!Enum.TryParse(pcgInfo.os, out AgentOS os))
                throw new ArgumentException($"Invalid os format: {pcgInfo.os} (integer value expected)", nameof(pcgInfo));

            switch (os)
            {
                case AgentOS.Windows: return await GeneratePackageForWindowsAsync(pcgInfo);
                case AgentOS.Android: return await GeneratePackageForAndroidAsync(pcgInfo);
                case AgentOS.Linux: return await GeneratePackageForLinuxAsync(pcgInfo);
                // Wrapping BadRequest in a completed task keeps this branch in the same awaited
                // form as the others.
                default: return await Task.FromResult<IActionResult>(BadRequest($"Unknown package OS: {pcgInfo.os}"));
            }
        }

        [HttpGet]
        [Route("versions")]
        public IActionResult GetAgentVersions()
        {
            // The service returns the versions already formatted, so the string goes to the client
            // unchanged.
            string versions = _pcgService.GetAgentVersions();
            return Content(versions);
        }


        [HttpGet]
        [Route("agentconfig")]
        public IActionResult GetAgentConnectConfig()
        {
            string pcgAgentTcpAddressesConf = _pcgService.GetAgentConnectConfig();

            return Content(pcgAgentTcpAddressesConf);
        }

        [HttpPost]
        [Route("agentconfig")]
        public IActionResult SetAgentConnectConfig([FromBody][Required]InputData inputData)
        {
            // The model-bound InputData is turned back into a JSON string with Newtonsoft, because
            // the service method takes the configuration as text.
            _pcgService.SetAgentConnectionConfig(Newtonsoft.Json.JsonConvert.SerializeObject(inputData));
            return Ok();
        }

        [HttpGet]
        [Route("agentconfig/proxyconfig/{platformType}")]
        public IActionResult GetAgentConnectProxyConfig(string platformType)
        {
            // platformType comes straight from the URL segment and is forwarded with no case
            // folding or validation here.
            string pcgAgentProxyConfig = _pcgService.GetAgentConnectProxyConfig(platformType);
            return Content(pcgAgentProxyConfig);
        }

        [HttpPost]
        [Route("package/xva")]
        public async Task<IActionResult> GenerateXvaPackageAsync([FromBody][Required]PcgInfo pcgInfo)
        {
            // Unlike the main package route, a null body here is logged and answered with 400
            // instead of throwing.
            if (pcgInfo is null)
            {
                _logger.Warn("PcgInfo is null");
                return BadRequest();
            }
            return await GenerateXvaPackageForWindowsAsync(pcgInfo);
        }


        [HttpGet]
        [Route("versions/xva")]
        public async Task<IActionResult> GetVideoAgentVersionsAsync()
        {
            // Video agent versions are looked up for Windows, the only target the xva route
            // builds.
            string versions = await _pcgService.GetVideoAgentVersionsAsync(AgentOS.Windows);
            return Content(versions);
        }

        [HttpGet]
        [Route("agentconfig/xva")]
        public IActionResult GetVideoAgentConnectConfig()
        {
            string pcgVideoAgentConfig = _pcgService.GetVideoAgentConnectConfig();

            return Content(pcgVideoAgentConfig);
        }

        private async Task<IActionResult> GenerateXvaPackageForWindowsAsync(PcgInfo pcgInfo)
        {
            // file first holds the installer for the requested version, stored under a versioned
            // .exe name, and is later reassigned to the built package.
            var file = _pcgService.GetVideoAgentInstaller(pcgInfo.agentVersion, AgentOS.Windows);

            var iniFile = new Dictionary<string, byte[]>
            {
                { $"SetupDratavoDorriRoVideoAgent-{pcgInfo.agentVersion}.exe", file }
            };

            // The token is applied to the account service's connection before any call is made on
            // it.
            string token = _tokenGenerator.GenerateHelpDeskToken(_identity);
            _accountService.Connection.ApplyToken(token);

            StringBuilder iniData = new StringBuilder();
            // The INI holds a single DeploySvr line, and Encoding.ASCII turns any non-ASCII
            // character in the addresses into '?'.
            iniData.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);
            var iniContents = Encoding.ASCII.GetBytes(iniData.ToString());

            StringBuilder proxyData = new StringBuilder();
            proxyData = AppendToStringBuilder(_pcgService.GetAgentProxyConfig("Windows".ToLowerInvariant()), proxyData);


            // Version joins agent and wrap versions, e.g. agentVersion "15.2" and wrapVersion "3"
            // give "15.2.3".
            DataWrapper data = new DataWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniContents,
                Binaries = iniFile,
                PackageName = "DorriRo Video Agent",
                Version = $"{pcgInfo.agentVersion}.{pcgInfo.wrapVersion}",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = false,
                ProxyConfig = proxyData.ToString()
            };

            // file now holds the package bytes; UpdateMc captures the variable, so the uploads
            // send this package, not the installer.
            file = _engine.CreateXvaWindowsPackage(data);

            _logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                "xsightvideoagent.pcg", file.Length, data.Version, data.WrapVersion);

            IDictionary<int, string> mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);

            // Instance ids become invariant-culture string keys, e.g. 12 becomes "12"; a null
            // token map stays null and is passed to each upload as is.
            var tokens = mcTokens?.ToDictionary(entry => entry.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), entry => entry.Value);

            // Do this AFTER the above call to GenerateWindowsPackage.
            // We need to update each MC.
            async Task UpdateMc(int mcInstanceId)
            {
                // The same package goes out under two platform names in turn, and SetXvaPcgInfo
                // runs only after both uploads for that instance finish.
                await _mcInstanceProvider.UploadPackage(
                        "WindowsDesktop",
                        "xsightvideoagent.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                await _mcInstanceProvider.UploadPackage(
                        "WindowsPhone",
                        "xsightvideoagent.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                _pcgService.SetXvaPcgInfo(pcgInfo.description, pcgInfo.agentVersion, mcInstanceId, pcgInfo.publicAddresses, AgentOS.Windows);
            }

            // Instances are updated concurrently. An empty mcConnectionIds returns Ok with no
            // upload, and a null one makes Select throw ArgumentNullException. A failing upload
            // faults the whole call while other instances may already be updated.
            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UpdateMc));

            return Ok();
        }

        private async Task<IActionResult> GeneratePackageForAndroidAsync(PcgInfo pcgInfo)
        {
            var file = _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Android);

            var binaries = new Dictionary<string, byte[]>
            {
                { $"DorriRoAgent-{pcgInfo.agentVersion}.apk", file }
            };

            var latestChatAgentVersion = string.Empty;
            var includeChatAgent = pcgInfo.IncludeChatAgent;

            var token = _tokenGenerator.GenerateHelpDeskToken(_identity);
            _accountService.Connection.ApplyToken(token);

            var chatConfig = await _accountService.GetChatConfig();
            // The chat agent is included only when the account has chat or SR enabled and the
            // caller asked for it, e.g. IsEnabled false, IsSrEnabled true and IncludeChatAgent
            // true give true.
            includeChatAgent = (chatConfig.IsEnabled || chatConfig.IsSrEnabled) && pcgInfo.IncludeChatAgent;
            if (includeChatAgent)
            {
                // The versions JSON must be an array of string maps, and only the first entry's
                // "versionName" is used, e.g. [{"versionName":"3.1"}] adds
                // DorriRoChatAgent-3.1.apk.
                var chatAgentVersions = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(_pcgService.GetChatAgentVersions(AgentOS.Android));
                if (chatAgentVersions.Length > 0)
                {
                    // A missing key sets latestChatAgentVersion to null, so no chat APK is added,
                    // while includeChatAgent stays true and that null later reaches SetPcgInfo.
                    chatAgentVersions[0].TryGetValue("versionName", out latestChatAgentVersion);
                    if (!string.IsNullOrEmpty(latestChatAgentVersion))
                    {
                        binaries.Add($"DorriRoChatAgent-{latestChatAgentVersion}.apk", _pcgService.GetChatAgentApk(latestChatAgentVersion, AgentOS.Android));
                    }
                }
            }

            var primaryRootCertificates = await _mcInstanceProvider.GetPrimaryRootCertificates();
            // Select is deferred, so CertData is read when the sequence is enumerated during
            // package creation, not here.
            var certificates = primaryRootCertificates.Select((McSystemCertificateModel cert) => cert.CertData);
            var iniData = new StringBuilder();
            iniData.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);

            var proxyData = new StringBuilder();
            proxyData = AppendToStringBuilder(_pcgService.GetAgentProxyConfig(AgentOS.Android.ToString().ToLower()), proxyData);
            // The reconnect intent line follows the proxy commands only when at least one was
            // written, so an empty proxy object leaves ProxyConfig empty.
            if (proxyData.Length > 0)
            {
                proxyData.AppendLine("sendintent -b \"intent://net.dratavo.dorriro#Intent;action=reconnect;component=net.dratavo.dorriro/.receivers.ServiceCommandReceiver;end\"");
            }

            var data = new DataWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = Encoding.ASCII.GetBytes(iniData.ToString()),
                Binaries = binaries,
                PackageName = "DorriRo Agent",
                Version = $"{pcgInfo.agentVersion}.{pcgInfo.wrapVersion}",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                CertData = certificates,
                IncludeChatAgent = includeChatAgent,
                ProxyConfig = proxyData.ToString()
            };

            // file is replaced by the package bytes before UpdateMc captures it for upload.
            file = _engine.CreateAndroidPackage(data);

            _logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                "dorriro.pcg", file.Length, data.Version, data.WrapVersion);

            var mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);
            var tokens = mcTokens?.ToDictionary(entry => entry.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), entry => entry.Value);

            async Task UpdateMc(int mcInstanceId)
            {
                await _mcInstanceProvider.UploadPackage(
                        "AndroidPlus",
                        "dorriro.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                // The chat version is recorded only when the chat agent was included, and null is
                // passed otherwise.
                _pcgService.SetPcgInfo(pcgInfo.description, pcgInfo.agentVersion, includeChatAgent ? latestChatAgentVersion : null, mcInstanceId, pcgInfo.publicAddresses, AgentOS.Android);
            }

            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UpdateMc));

            return Ok();
        }

        private async Task<IActionResult> GeneratePackageForLinuxAsync(PcgInfo pcgInfo)
        {
            // The Linux binary is fetched through GetAgentApk like the others and named as a .deb
            // inside the package.
            var file = _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Linux);

            var binaries = new Dictionary<string, byte[]>
            {
                { $"DorriRoLinuxAgent-{pcgInfo.agentVersion}.deb", file }
            };

            string token = _tokenGenerator.GenerateHelpDeskToken(_identity);
            _accountService.Connection.ApplyToken(token);

            StringBuilder iniData = new StringBuilder();
            iniData.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);

            // Linux packages set no ProxyConfig and no certificates, and never include a chat
            // agent.
            DataWrapper data = new DataWrapper()
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = Encoding.ASCII.GetBytes(iniData.ToString()),
                Binaries = binaries,
                PackageName = "DorriRo Linux Agent",
                Version = $"{pcgInfo.agentVersion}.{pcgInfo.wrapVersion}",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = false
            };

            file = _engine.CreateLinuxPackage(data);

            IDictionary<int, string> mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);

            var tokens = mcTokens?.ToDictionary(entry => entry.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), entry => entry.Value);

            async Task UpdateMc(int mcInstanceId)
            {
                // Linux uploads once per instance, under the single platform name "Linux".
                await _mcInstanceProvider.UploadPackage(
                        "Linux",
                        "xsightlinuxagent.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                _pcgService.SetPcgInfo(pcgInfo.description, pcgInfo.agentVersion, null, mcInstanceId, pcgInfo.publicAddresses, AgentOS.Linux);
            }

            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UpdateMc));

            return Ok();
        }

        /// <summary>
        /// Selects the chat agent as the Android builder does, but uploads under two platform names
        /// like the xva builder.
        /// </summary>
        private async Task<IActionResult> GeneratePackageForWindowsAsync(PcgInfo pcgInfo)
        {
            var file = _pcgService.GetAgentApk(pcgInfo.agentVersion, AgentOS.Windows);

            var binaries = new Dictionary<string, byte[]>
            {
                { $"DorriRoWindowsAgent-{pcgInfo.agentVersion}.exe", file }
            };

            var latestChatAgentVersion = string.Empty;
            var includeChatAgent = pcgInfo.IncludeChatAgent;

            var token = _tokenGenerator.GenerateHelpDeskToken(_identity);
            _accountService.Connection.ApplyToken(token);

            var chatConfig = await _accountService.GetChatConfig();
            // Same rule as Android: chat or SR must be enabled on the account, and the caller must
            // request the chat agent.
            includeChatAgent = (chatConfig.IsEnabled || chatConfig.IsSrEnabled) && pcgInfo.IncludeChatAgent;
            if (includeChatAgent)
            {
                var chatAgentVersions = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(_pcgService.GetChatAgentVersions(AgentOS.Windows));
                if (chatAgentVersions.Length > 0)
                {
                    chatAgentVersions[0].TryGetValue("versionName", out latestChatAgentVersion);
                    if (!string.IsNullOrEmpty(latestChatAgentVersion))
                    {
                        binaries.Add($"DorriRoWindowsChatAgent-{latestChatAgentVersion}.exe", _pcgService.GetChatAgentApk(latestChatAgentVersion, AgentOS.Windows));
                    }
                }
            }

            var iniData = new StringBuilder();
            iniData.AppendLine("DeploySvr=" + pcgInfo.publicAddresses);
            var iniContents = Encoding.ASCII.GetBytes(iniData.ToString());

            var proxyData = new StringBuilder();
            proxyData = AppendToStringBuilder(_pcgService.GetAgentProxyConfig(AgentOS.Windows.ToString().ToLower()), proxyData);

            // The package name gains " and Chat" only when the chat agent is included, giving
            // "DorriRo Windows Agent and Chat".
            var data = new DataWrapper
            {
                AddressesList = pcgInfo.publicAddresses,
                IniFileName = "DorriRoSetup.ini",
                IniData = iniContents,
                Binaries = binaries,
                PackageName = $"DorriRo Windows Agent{(includeChatAgent ? " and Chat" : string.Empty)}",
                Version = $"{pcgInfo.agentVersion}.{pcgInfo.wrapVersion}",
                WrapVersion = pcgInfo.wrapVersion,
                Comment = pcgInfo.description,
                IncludeChatAgent = includeChatAgent,
                ProxyConfig = proxyData.ToString()
            };

            file = _engine.CreateWindowsPackage(data);

            _logger.InfoFormat("File created. Name: '{0}', size: '{1}' bytes, version: '{2}', wrap version: '{3}'.",
                "xsightwindowsagent.pcg", file.Length, data.Version, data.WrapVersion);

            IDictionary<int, string> mcTokens = await _sessionService.GetAllMobiControlAccessTokens(_identity);

            var tokens = mcTokens?.ToDictionary(entry => entry.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), entry => entry.Value);

            // Do this AFTER the above call to GenerateWindowsPackage.
            // We need to update each MC.
            async Task UpdateMc(int mcInstanceId)
            {
                await _mcInstanceProvider.UploadPackage(
                        "WindowsDesktop",
                        "xsightwindowsagent.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                await _mcInstanceProvider.UploadPackage(
                        "WindowsPhone",
                        "xsightwindowsagent.pcg",
                        file,
                        tokens,
                        mcInstanceId
                    );

                // Runs only after both uploads for the instance succeed, so a failed upload leaves
                // that instance unrecorded.
                _pcgService.SetPcgInfo(pcgInfo.description, pcgInfo.agentVersion, includeChatAgent ? latestChatAgentVersion : null, mcInstanceId, pcgInfo.publicAddresses, AgentOS.Windows);
            }

            await Task.WhenAll(pcgInfo.mcConnectionIds.Select(UpdateMc));

            return Ok();
        }

        /// <summary>
        /// Turns a JSON object into one writeprivateprofstring line per property in section
        /// Dorriro, e.g. {"Host":"p.local","Enabled":true} gives lines ending "Host p.local" and
        /// "Enabled true". Invalid JSON makes Parse throw, and a root that is not an object makes
        /// EnumerateObject throw InvalidOperationException.
        /// </summary>
        private StringBuilder AppendToStringBuilder(string jsonString, StringBuilder stringBuilder)
        {
            JsonElement proxyConfigJson = JsonDocument.Parse(jsonString).RootElement;
            foreach (JsonProperty property in proxyConfigJson.EnumerateObject())
            {
                // Booleans are written as lowercase text, while other values use JsonElement's
                // text: a string's content without quotes, a number as written, objects and arrays
                // as raw JSON.
                object value = property.Value.ValueKind switch
                {
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    _ => property.Value,
                };
                stringBuilder.AppendLine($"writeprivateprofstring Dorriro {property.Name} {value}");
            }
            // The same builder instance is returned, so the callers' reassignment keeps what was
            // already in it.
            return stringBuilder;
        }
    }
}
