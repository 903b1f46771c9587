/*
 * Reads and writes agent distribution settings through named stored procedures on the injected
 * database, with parameters added by name before each call. Text results that come back blank are
 * replaced with a fixed JSON fallback, and most have an "<A>[" prefix and "]</A>" suffix stripped
 * so the caller gets only the inner text. Binary results such as installers are returned as the
 * scalar byte array. The two save methods stamp each call with the current request user's name
 * taken from the HTTP context. Saving connection metrics also asks the comm client to refresh its
 * server list, and the video agent connection config is built from the host provider instead of
 * the database.
 */
using System.Security.Claims;
using Dratavo.Data.SqlClient;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.Insight.DeviceAnalysis.Core.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class PcgService
{

    readonly IDatabase _database;
    readonly ILandanixServiceClient _commClient;
    readonly IReadOnlyHostProvider _hostProvider;
    readonly IHttpContextAccessor _httpContextAccessor;

	
	public PcgService(IDatabase database, IHttpContextAccessor httpContextAccessor, ILandanixServiceClient commClient, IReadOnlyHostProvider hostProvider)
    {
        _database = database;
        _httpContextAccessor = httpContextAccessor;
        _commClient = commClient;
        _hostProvider = hostProvider;
    }

    public string GetAgentVersions()
    {

        // ExecuteScalar reads a single text value, and a blank or whitespace-only result falls
        // back to an empty JSON object.
        var ds = _database.StoredProcedures["conf_GetAgentVersions"].ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(ds))
        {
            return "{}";
        }

        // Example: "<A>[{"v":"1"}]</A>" becomes "{"v":"1"}". The brackets are removed along with
        // the tags, and because matching ignores case, "<a>[" is removed too.
        return ds.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }


    public string GetAgentConnectConfig()
    {

        var ds = _database.StoredProcedures["conf_GetAgentConnectionConfig"].ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(ds))
        {
            return "{}";
        }

        return ds.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }

    public string GetAgentConnectProxyConfig(string platformType)
    {
        var cmd = _database.StoredProcedures["conf_GetAgentProxyConfig"];
        cmd.Parameters.Add("platformType", platformType);

        var ds = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(ds))
        {
            return "{}";
        }

        return ds.Replace("<A>[", "", StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", "", StringComparison.InvariantCultureIgnoreCase);
    }

    public byte[] GetAgentApk(string version, AgentOS osId)
    {

        var cmd = _database.StoredProcedures["conf_GetAgentApk"];
        cmd.Parameters.Add("version", version);
        cmd.Parameters.Add("osId", (int)osId);

        var ds = cmd.ExecuteScalar<byte[]>();

        return ds;
    }

    public void SetAgentConnectionConfig(string agentConfigPayload)
    {

        var cmd = _database.StoredProcedures["conf_SetAgentConnectionMetrics"];
        cmd.Parameters.Add("config", agentConfigPayload);

        // The server list refresh runs only after the write returns, so an exception from
        // ExecuteNonQuery means the refresh is never requested.
        cmd.ExecuteNonQuery();
        _commClient.UpdateServerList();
    }

    public string GetAgentProxyConfig(string platform)
    {
        // This has the same shape as GetAgentConnectProxyConfig but calls a different procedure,
        // with the same "{}" fallback and the same case-insensitive tag stripping.
        var cmd = _database.StoredProcedures["xds_GetAgentProxyConfig"];
        cmd.Parameters.Add("platformType", platform);

        var ds = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(ds))
        {
            return "{}";
        }

        return ds.Replace("<A>[", string.Empty, StringComparison.InvariantCultureIgnoreCase).Replace("]</A>", string.Empty,
            StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Gets the chat agent versions
    /// </summary>
    public string GetChatAgentVersions(AgentOS osId = AgentOS.Android)
    {
        var cmd = _database.StoredProcedures["conf_GetChatAgentVersions"];
        cmd.Parameters.Add("osId", (int)osId);

        var ds = cmd.ExecuteScalar<string>();

        // Unlike the other getters, these Replace calls use the ordinal overload, so only the
        // exact upper-case "<A>[" and "]</A>" are removed.
        return !string.IsNullOrWhiteSpace(ds) ? ds.Replace("<A>[", string.Empty).Replace("]</A>", string.Empty) : "{}";
    }

    public byte[] GetChatAgentApk(string version, AgentOS osId = AgentOS.Android)
    {
        var cmd = _database.StoredProcedures["conf_GetChatAgentApk"];
        cmd.Parameters.Add("version", version);
        cmd.Parameters.Add("osId", (int)osId);

        return cmd.ExecuteScalar<byte[]>(); 
    }

    public void SetPcgInfo(string name, string agentVersion, string chatAgentVersion, int mcConnectionId, string publicAddresses, AgentOS osId)
    {
        var cmd = _database.StoredProcedures["conf_SavePcgInfo"];
        cmd.Parameters.Add("name", name);
        cmd.Parameters.Add("agentVersion", agentVersion);
        cmd.Parameters.Add("chatAgentVersion", chatAgentVersion);
        cmd.Parameters.Add("mcConnectionId", mcConnectionId);
        cmd.Parameters.Add("publicAddresses", publicAddresses);
        // This is null when there is no current HTTP context or its identity is not a
        // ClaimsIdentity, so in that case the procedure receives a null user.
        cmd.Parameters.Add("user", PrincipalIdentity()?.Name);
        cmd.Parameters.Add("osId", (int)osId);
        cmd.ExecuteNonQuery();
    }

    public byte[] GetVideoAgentInstaller(string version, AgentOS osId)
    {
        var cmd = _database.StoredProcedures["conf_GetCameraServiceMsi"];
        cmd.Parameters.Add("version", version);
        cmd.Parameters.Add("osId", (int)osId);

        return cmd.ExecuteScalar<byte[]>();
    }

    public async Task<string> GetVideoAgentVersionsAsync(AgentOS osId = AgentOS.Windows)
    {
        var cmd = _database.StoredProcedures["conf_GetCameraServiceVersions"];
        cmd.Parameters.Add("osId", (int)osId);

        // This is the only async call here, and an empty result becomes "[]", a JSON array rather
        // than the "{}" used by the other getters.
        var res = await cmd.ExecuteScalarAsync<string>();

        return string.IsNullOrWhiteSpace(res) ? "[]" : res;
    }

    public string GetVideoAgentConnectConfig()
    {
        // Hosts a:5494 and b:5494 give "a:5494,b:5494", while no hosts give an empty string.
        var allxsd = _hostProvider.GetHosts();
        var config = new VideoAgentConnectionConfig
        {
            PublicAddresses = string.Join(",", allxsd.Select(xds => $"{xds.Host}:{xds.CommPort}"))
        };

        // Serialized with System.Text.Json default options, so property names keep their C#
        // casing.
        return System.Text.Json.JsonSerializer.Serialize(config);
    }

    public void SetXvaPcgInfo(string name, string agentVersion, int mcConnectionId, string publicAddresses, AgentOS osId)
    {
        var cmd = _database.StoredProcedures["conf_SaveXvaPcgInfo"];
        cmd.Parameters.Add("name", name);
        cmd.Parameters.Add("agentVersion", agentVersion);
        cmd.Parameters.Add("mcConnectionId", mcConnectionId);
        cmd.Parameters.Add("publicAddresses", publicAddresses);
        // Uses the same user stamping as SetPcgInfo, but this variant has no chat agent version.
        cmd.Parameters.Add("user", PrincipalIdentity()?.Name);
        cmd.Parameters.Add("osId", (int)osId);
        cmd.ExecuteNonQuery();
    }

    private ClaimsIdentity? PrincipalIdentity()
    {
        // Each null-conditional step stops at the first missing link, so the result is null
        // instead of throwing when the context, user or identity is absent.
        return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }
}
