/*
 * Reads device details from the database and reads or writes a device's custom attributes through
 * a MobiControl client chosen by connection id. Each remote call first obtains the client and an
 * access token for the current request's user. It applies the token to the client's connection
 * before calling. A write updates the remote device first, then stores a JSON copy of the
 * attributes through a stored procedure.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class DeviceService
{
    private readonly Dratavo.Data.SqlClient.IDatabase _database;
    private readonly IMobiControlClientProvider _mcClientProvider;
    private readonly ISessionService _sessionService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public DeviceService(Dratavo.Data.SqlClient.IDatabase database,
        IHttpContextAccessor httpContextAccessor,
        IMobiControlClientProvider mcClientProvider,
        ISessionService sessionService
        )
    {
        _database = database;
        _httpContextAccessor = httpContextAccessor;
        _mcClientProvider = mcClientProvider;
        _sessionService = sessionService;
    }

    public string GetDeviceInfo(string mcDeviceId)
    {
        var cmd = _database.StoredProcedures["sdd_GetDeviceInfo"];
        cmd.Parameters.Add("mcDeviceId", mcDeviceId);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "", StringComparison.InvariantCulture).Replace("</A>", "", StringComparison.InvariantCulture);
    }

    public async Task<string> GetDeviceCustomAttributes(
        int connectionId,
        string mcDeviceId)
    {
        var mcPublicServiceClient = await _mcClientProvider.GetMcPublicServiceClient(connectionId);
        var accessToken = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetUser(), connectionId);

        // When reading, a missing token or client yields an empty JSON array instead of an error.
        if (string.IsNullOrEmpty(accessToken) || mcPublicServiceClient == null)
            return "[]";

        mcPublicServiceClient.Connection.ApplyToken(accessToken);

        return await mcPublicServiceClient.GetDeviceCustomAttributes(mcDeviceId);
    }

    public async Task SetDeviceCustomAttributes(int connectionId, string mcDeviceId, Dictionary<string, string> attributes)
    {
        var mcPublicServiceClient = await _mcClientProvider.GetMcPublicServiceClient(connectionId);
        var accessToken = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetUser(), connectionId);

        // When writing, a missing token or client throws, so nothing is sent and the stored copy
        // is left alone.
        if (string.IsNullOrEmpty(accessToken) || mcPublicServiceClient == null)
            throw new UnauthorizedAccessException("Unable to attain token for MC call");

        mcPublicServiceClient.Connection.ApplyToken(accessToken);

        await mcPublicServiceClient.SetDeviceCustomAttributes(mcDeviceId, attributes);

        // Runs only after the remote update completes; if that call throws, the stored copy keeps
        // its old value.
        var cmd = _database.StoredProcedures["conf_SetCustomAttributes"];
        cmd.Parameters.Add("mcDeviceId", mcDeviceId);
        cmd.Parameters.Add("attributes", System.Text.Json.JsonSerializer.Serialize(attributes));
        cmd.ExecuteNonQuery();
    }

    private ClaimsIdentity? GetUser()
    {
        // Null when there is no current HTTP context or its identity is not a ClaimsIdentity; the
        // null is passed on to the session service as is.
        return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }
}
