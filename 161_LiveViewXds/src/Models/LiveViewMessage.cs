/*
 * Extends the shared live-view message with the connection it arrived on and with role
 * permissions, and adds helpers to parse it, answer it and identify its sender. Responses reuse
 * the same instance: SendResponse sets the mode and status and sends the message back over
 * Connection, so Connection must be set before any Send call. User lookups go through
 * LiveViewController by connection.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using LiveView.Xds.Controllers;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Landanix.Contracts;

namespace LiveView.Xds.Models;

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

    public static string HandleXml(string text)
    {
        // &amp; is replaced last so that an escaped entity stays literal: &amp;lt; becomes &lt;,
        // not <.
        return text.Replace("<A>", string.Empty, StringComparison.Ordinal).Replace("</A>", string.Empty, StringComparison.Ordinal)
            .Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&lt;", "<", StringComparison.Ordinal)
            .Replace("&quot;", "\"", StringComparison.Ordinal)
            .Replace("&apos;", "'", StringComparison.Ordinal)
            .Replace("&amp;", "&", StringComparison.Ordinal);
    }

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

    public void SendResponse(string status)
    {
        // Overwrites Mode and Status on this instance, so the request object itself is sent as the
        // response.
        base.Mode = "resp";
        base.Status = status;
        Connection.Send(this);
    }

    public ClaimsIdentity GetUserClaimIdentity()
    {
        // Returns null when no user is tied to the connection. An identity of any other type makes
        // the cast throw.
        return (ClaimsIdentity)LiveViewController.GetUserByConnection(Connection)?.Identity;
    }

    public Guid GetUserId()
    {
        IPrincipal principal = LiveViewController.GetUserByConnection(Connection);
        if (principal == null)
        {
            // When no user is found for the connection, the result is Guid.Empty.
            return default(Guid);
        }
        ClaimsIdentity identity = (ClaimsIdentity)principal.Identity;
        // A missing or malformed UserId claim makes the Guid constructor throw.
        return new Guid(identity?.GetClaimValue("UserId", false));
    }
}
