/*
 * Serves configuration, version lists and installer binaries for mobile and video capture agents,
 * mostly by running a named stored procedure and returning its scalar result. String results
 * wrapped as <A>[...]</A> have the wrapper and the outer brackets removed, and an empty result
 * becomes "{}". Writes record the current HTTP user's name. Saving connection metrics also asks
 * the Landanix client to refresh its server list. Video agent addresses come from the host
 * provider rather than the database.
 */
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

/// <summary>
/// Data
/// </summary>
public class PcgService
{
    private readonly IDatabase m_Database;
    private readonly ILandanixServiceClient m_LandanixClient;
    private readonly IReadOnlyHostProvider m_HostProvider;
    /// <summary>
    /// Gives access to the current request, so that saves can record the caller's identity name.
    /// </summary>
    private readonly IHttpContextAccessor m_HttpContextAccessor;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="database"></param>
    public PcgService(IDatabase database, IHttpContextAccessor httpContextAccessor, ILandanixServiceClient commClient, IReadOnlyHostProvider hostProvider)
    {
        m_Database = database;
        m_HttpContextAccessor = httpContextAccessor;
        m_LandanixClient = commClient;
        m_HostProvider = hostProvider;
    }

    /// <summary>
    /// Get agent versions
    /// </summary>
    /// <returns></returns>
    public string GetAgentVersions()
    {
        var command = m_Database.StoredProcedures["conf_GetAgentVersions"];
        var result = command.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
            return "{}";

        // The wrapper is removed without regard to case. For example, <A>[{"v":"1"}]</A> becomes
        // {"v":"1"}.
        return result.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Get the agent connectivity configuration
    /// </summary>
    /// <returns></returns>
    public string GetAgentConnectConfig()
    {
        var command = m_Database.StoredProcedures["conf_GetAgentConnectionConfig"];
        var result = command.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
            return "{}";

        return result.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Uses conf_GetAgentProxyConfig. GetAgentProxyConfig below sends the same parameter to a
    /// different procedure, xds_GetAgentProxyConfig.
    /// </summary>
    public string GetAgentConnectProxyConfig(string platformType)
    {
        var command = m_Database.StoredProcedures["conf_GetAgentProxyConfig"];
        command.Parameters.Add("platformType", platformType);
        var result = command.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
            return "{}";

        return result.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Download the agent installer
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    public byte[] GetAgentApk(string version, AgentOS osId)
    {
        var command = m_Database.StoredProcedures["conf_GetAgentApk"];
        command.Parameters.Add("version", version);
        // The enum is sent as its integer value, as in every method here that takes osId.
        command.Parameters.Add("osId", (int)osId);

        return command.ExecuteScalar<byte[]>();
    }

    /// <summary>
    /// Save the agent connectivity configuration, server connections
    /// </summary>
    /// <returns></returns>
    public void SetAgentConnectionConfig(string agentConfigPayload)
    {
        var command = m_Database.StoredProcedures["conf_SetAgentConnectionMetrics"];
        command.Parameters.Add("config", agentConfigPayload);
        command.ExecuteNonQuery();

        // This runs only after the procedure has completed without throwing, so a failed save does
        // not trigger a server list refresh.
        m_LandanixClient.UpdateServerList();
    }

    public string GetAgentProxyConfig(string platform)
    {
        var command = m_Database.StoredProcedures["xds_GetAgentProxyConfig"];
        command.Parameters.Add("platformType", platform);
        var result = command.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
            return "{}";

        return result.Replace("<A>[", string.Empty, StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", string.Empty, StringComparison.InvariantCultureIgnoreCase);
    }

    public string GetChatAgentVersions(AgentOS osId = AgentOS.Android)
    {
        var command = m_Database.StoredProcedures["conf_GetChatAgentVersions"];
        command.Parameters.Add("osId", (int)osId);
        var result = command.ExecuteScalar<string>();
        // Here Replace uses the default ordinal comparison, so the wrapper is removed only when
        // its case matches exactly, unlike the other getters.
        if (!string.IsNullOrWhiteSpace(result))
            return result.Replace("<A>[", string.Empty).Replace("]</A>", string.Empty);
        return "{}";
    }

    public byte[] GetChatAgentApk(string version, AgentOS osId = AgentOS.Android)
    {
        var command = m_Database.StoredProcedures["conf_GetChatAgentApk"];
        command.Parameters.Add("version", version);
        command.Parameters.Add("osId", (int)osId);
        return command.ExecuteScalar<byte[]>();
    }

    public void SetPcgInfo(string name, string agentVersion, string chatAgentVersion,
        int mcConnectionId, string publicAddresses, AgentOS osId)
    {
        var command = m_Database.StoredProcedures["conf_SavePcgInfo"];
        command.Parameters.Add("name", name);
        command.Parameters.Add("agentVersion", agentVersion);
        command.Parameters.Add("chatAgentVersion", chatAgentVersion);
        command.Parameters.Add("mcConnectionId", mcConnectionId);
        command.Parameters.Add("publicAddresses", publicAddresses);
        // The user is null when there is no HTTP context or when the identity is not a
        // ClaimsIdentity.
        command.Parameters.Add("user", GetIdentity()?.Name);
        command.Parameters.Add("osId", (int)osId);
        command.ExecuteNonQuery();
    }

    #region Video Capture Agent

    public byte[] GetVideoAgentInstaller(string version, AgentOS osId)
    {
        var command = m_Database.StoredProcedures["conf_GetCameraServiceMsi"];
        command.Parameters.Add("version", version);
        command.Parameters.Add("osId", (int)osId);

        return command.ExecuteScalar<byte[]>();
    }

    public async Task<string> GetVideoAgentVersionsAsync(AgentOS osId = AgentOS.Windows)
    {
        var command = m_Database.StoredProcedures["conf_GetCameraServiceVersions"];
        command.Parameters.Add("osId", (int)osId);
        var result = await command.ExecuteScalarAsync<string>();
        // The result is returned without stripping, and an empty result becomes an empty array
        // rather than "{}".
        return string.IsNullOrWhiteSpace(result) ? "[]" : result;
    }

    public string GetVideoAgentConnectConfig()
    {
        // Each host becomes host:commPort, joined by commas, so hosts a and b on port 9000 give
        // "a:9000,b:9000". The config object is then serialized to JSON.
        var hosts = m_HostProvider.GetHosts();
        var config = new VideoAgentConnectionConfig
        {
            PublicAddresses = string.Join(",", hosts.Select(xds => $"{xds.Host}:{xds.CommPort}"))
        };

        return JsonSerializer.Serialize(config);
    }

    /// <summary>
    /// Same as SetPcgInfo, but without a chat agent version and saved through conf_SaveXvaPcgInfo.
    /// </summary>
    public void SetXvaPcgInfo(string name, string agentVersion,
        int mcConnectionId, string publicAddresses, AgentOS osId)
    {
        var command = m_Database.StoredProcedures["conf_SaveXvaPcgInfo"];
        command.Parameters.Add("name", name);
        command.Parameters.Add("agentVersion", agentVersion);
        command.Parameters.Add("mcConnectionId", mcConnectionId);
        command.Parameters.Add("publicAddresses", publicAddresses);
        command.Parameters.Add("user", GetIdentity()?.Name);
        command.Parameters.Add("osId", (int)osId);
        command.ExecuteNonQuery();
    }

    #endregion Video Capture Agent

    private ClaimsIdentity? GetIdentity()
    {
        // Any missing link in the chain yields null rather than throwing.
        return m_HttpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }
}
