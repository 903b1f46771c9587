/*
 * A live-view message exchanged over a connection, extending the shared contract with the
 * connection it arrived on and optional role permissions. The Send methods reuse the same instance
 * as the reply by switching it to response mode, setting a status and sending it back. The user
 * helpers look up the user tied to the connection through LiveViewController.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal sealed class LiveViewMessage : Landanix.Contracts.LiveViewMessage
{
    [JsonIgnore]
    public IConnection Connection { get; set; }

    [JsonPropertyName("rolePerm")]
    public IEnumerable<UpdateResourceRolesEntity> RolePermissions { get; set; }

    public static LiveViewMessage FromJson(string json)
    {
        return JsonSerializer.Deserialize<LiveViewMessage>(json, SerializerOptions);
    }

    /// <summary>
    /// Strips &lt;A&gt; tags and decodes five XML entities, with &amp;amp; last so that escaped
    /// entities survive one level: "&amp;amp;lt;" matches none of the earlier steps and ends up as
    /// "&amp;lt;".
    /// </summary>
    public static string HandleXml(
        string text)
        => text.Replace("<A>", string.Empty, StringComparison.Ordinal)
            .Replace("</A>", string.Empty, StringComparison.Ordinal)
            .Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&lt;", "<", StringComparison.Ordinal)
            .Replace("&quot;", "\"", StringComparison.Ordinal)
            .Replace("&apos;", "'", StringComparison.Ordinal)
            .Replace("&amp;", "&", StringComparison.Ordinal);

    public void SendOkResponse()
    {
        SendResponse("ok");
    }
    public void SendUnauthorizedResponse()
    {
        SendResponse("Unauthorized");
    }
    public void SendInactiveResponse()
    {
        SendResponse("No active session");
    }
    /// <summary>
    /// Overwrites this message's Mode and Status, so Connection must be set, and the request's own
    /// status is lost.
    /// </summary>
    public void SendResponse(string status)
    {
        Mode = "resp";
        Status = status;
        Connection.Send(this);
    }
    public ClaimsIdentity GetUserClaimIdentity()
    {
        return (ClaimsIdentity)LiveViewController.GetUserByConnection(Connection)?.Identity;
    }
    public Guid GetUserId()
    {
        var user = LiveViewController.GetUserByConnection(Connection);
        if (user == null)
        {
            // A connection with no user gives Guid.Empty.
            return default;
        }
        // The UserId claim text must be a valid Guid string, or the Guid constructor throws.
        return new Guid(((ClaimsIdentity)user.Identity)
            ?.GetClaimValue("UserId", false));
    }
}
