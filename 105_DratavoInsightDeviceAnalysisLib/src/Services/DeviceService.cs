/*
 * Reads device details from the database, and reads or writes a device's custom attributes through
 * a MobiControl public service client. Each client call is authenticated with an access token
 * fetched for the current HTTP user and the given connection.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Session.Constants;
using Dratavo.DorriRo.Framework.Session.Contracts.Dto;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class DeviceService
{
    private readonly IDatabase _db;
    private readonly IMobiControlClientProvider _mcClientProvider;
    private readonly ISessionService _sessionService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public DeviceService(IDatabase database, IHttpContextAccessor httpContextAccessor, IMobiControlClientProvider mcClientProvider, ISessionService sessionService)
    {
        _db = database;
        _httpContextAccessor = httpContextAccessor;
        _mcClientProvider = mcClientProvider;
        _sessionService = sessionService;
    }

    /// <summary>
    /// Get device info (D)
    /// </summary>
    public string GetDeviceInfo(string mcDeviceId)
    {
        var command = _db.StoredProcedures["sdd_GetDeviceInfo"];
        command.Parameters.Add("mcDeviceId", mcDeviceId);
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        // Removes the <A> wrapper tags but decodes no entities; a blank result becomes "[]".
        return result.Replace("<A>", "", StringComparison.InvariantCulture).Replace("</A>", "", StringComparison.InvariantCulture);
    }

    public async Task<string> GetDeviceCustomAttributes(int connectionId, string mcDeviceId)
    {
        var client = await _mcClientProvider.GetMcPublicServiceClient(connectionId, false);

        var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetIdentity(), connectionId);

        // Both the client and a non-empty token are needed. If either is missing, the read returns
        // "[]" instead of throwing.
        if (string.IsNullOrEmpty(token) || client == null) return "[]";

        client.Connection.ApplyToken(token);

        return await client.GetDeviceCustomAttributes(mcDeviceId);
    }

    public async Task SetDeviceCustomAttributes(int connectionId, string mcDeviceId, Dictionary<string, string> attributes)
    {
        var client = await _mcClientProvider.GetMcPublicServiceClient(connectionId, false);
        var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetIdentity(), connectionId);

        // Unlike the read, the write throws UnauthorizedAccessException when the client or token
        // is missing, so nothing is written anywhere.
        if (string.IsNullOrEmpty(token) || client == null)
        {
            throw new UnauthorizedAccessException("Unable to attain token for MC call");
        }

        client.Connection.ApplyToken(token);

        //Set Custom attributes on device object
        await client.SetDeviceCustomAttributes(mcDeviceId, attributes);

        //Set appdata for matching device in DS
        var cmd = _db.StoredProcedures["conf_SetCustomAttributes"];
        // This database write runs only after the MobiControl call completes, so if that call
        // throws, the stored attributes are left unchanged. The attributes go in as a JSON object
        // serialized from the dictionary.
        cmd.Parameters.Add("mcDeviceId", mcDeviceId);
        cmd.Parameters.Add("attributes", System.Text.Json.JsonSerializer.Serialize(attributes));
        cmd.ExecuteNonQuery();
    }

    private ClaimsIdentity GetIdentity()
    {
        // Returns null when there is no current HTTP context, user or ClaimsIdentity, and that
        // null is passed on to the token lookup.
        return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }
}
