/*
 * Decides whether the caller of the current HTTP request may delete, update, link, submit or view
 * a ticket, or remove a watcher. Each check combines named feature permissions, looked up through
 * the access control service for the ticket's group, with identity tests such as being the
 * reporter or the creator. The user id, the fetched ticket and the group id are cached on the
 * instance after first use, so one instance serves one user and one ticket. If no HTTP context
 * existed at construction, every check answers false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;

internal class TicketsAuthorizationService : ITicketsAuthorizationService
{
    /// <summary>
    /// Maps a key from GetTicketUpdateMapKey to the extra permission that change needs. Lookup
    /// ignores case, so "Status" finds EditStatus. Properties not listed need only EditTicket.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _ticketUpdatePermissionMap =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["status"] = "EditStatus",
            ["priority"] = "EditPriority",
            ["deleteReporterId"] = "DeleteReporter",
            ["addReporterId"] = "EditReporter",
        };
    private readonly IAccessControlService _accessControlService;
    private readonly IXSightTicketService _dorriRoTicketService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Set once in the constructor. When true, each public check returns false, and
    /// SubmitTicketPermission gets false through IsUserAllowedFeature.
    /// </summary>
    private readonly bool _disableHttpAccessor;
    /// <summary>
    /// Caches filled lazily and shared by all checks on this instance. Once set, they are reused
    /// whatever ticket id a later call passes.
    /// </summary>
    private Guid? _userId;
    private ExtendedTicketModel? _tempTicket;
    private int? _groupId;

    public TicketsAuthorizationService(
        IXSightTicketService dorriRoTicketService,
        IAccessControlService accessControlService,
        IHttpContextAccessor http)
    {
        _dorriRoTicketService = dorriRoTicketService;
        _accessControlService = accessControlService;
        _httpContextAccessor = http;
        _disableHttpAccessor = _httpContextAccessor?.HttpContext == null;
    }
    
    public async Task<bool> DeleteTicketPermission(int ticketId, ExtendedTicketModel ticket)
    {
        // This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }

        var userCanDelete = await IsUserAllowedFeature(ticketId, new [] { "DeleteTicket" }, ResourceType.Group);
        var userCanCreateIncident = await IsUserAllowedFeature(ticketId, new [] { "CreateIncident" }, ResourceType.Group);

        // && binds tighter than ||, so this means DeleteTicket, or else a draft ticket the user
        // created while holding CreateIncident. Both permission lookups run before the result is
        // combined.
        return userCanDelete || string.Equals(ticket.Status, "draft", StringComparison.OrdinalIgnoreCase) && userCanCreateIncident && ValidateUserAccess(ticket);
    }

    public async Task<bool> RemoveWatcherPermission(int ticketId, Guid watcherId)
    {
        // This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }
        var userId = UserPublicId;
        
        var userCanEdit = await IsUserAllowedFeature(ticketId, new [] { "EditTicket" }, ResourceType.Group);
        var userCanCreateIncident = await IsUserAllowedFeature(ticketId, new [] { "CreateIncident" }, ResourceType.Group);
        
        // Removing yourself as a watcher is allowed. Otherwise EditTicket is enough, or
        // CreateIncident together with being the reporter; the ticket is fetched only if
        // CreateIncident is held.
        return watcherId == userId ||
               userCanEdit ||
               userCanCreateIncident && await IsReporter(ticketId);
    }

    public async Task<bool> IsUserAllowedFeature(int ticketId, IEnumerable<string> permissions, ResourceType resourceType = ResourceType.Group)
    {
        // This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }

        var principal = _httpContextAccessor.HttpContext!.User;
        
        // If neither the ticket nor the hd-group-id header supplies a group, the check falls back
        // to group 1.
        var groupId = await GetGroupIdAsync(ticketId) ?? 1;
        var isUserAllowedFeature = await _accessControlService.IsUserAllowedFeature(principal.Identity, resourceType, groupId, permissions);
        
        return isUserAllowedFeature;
    }

    public async Task<bool> ViewIncidentOrIsReporter(int ticketId)
    {
        // This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }

        var userId = UserPublicId;
        var ticketModel = await GetPartialTicketModelById(ticketId);
        var isUserAllowedFeatureViewTicket = await IsUserAllowedFeature(ticketModel.GroupId, new[] { "ViewTicket" });
        // The user counts as reporter if they match either of the ticket's two reporter ids.
        var isReporter = ticketModel.ReporterPublicId == userId || ticketModel.ReporterId == userId;
        
        return isReporter || isUserAllowedFeatureViewTicket;
    }

    public async Task<bool> UpdateTicketPermission(SubmitTicket body)
    {
        //This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }

        var ticketId = body.TicketId;
        var hasTicketUpdatePermission = await IsUserAllowedFeature(ticketId, new []{ "EditTicket" }, ResourceType.Group);
        
        if (hasTicketUpdatePermission)
        {
            // EditTicket is necessary but not enough: each changed field listed in the permission
            // map also needs its own permission.
            hasTicketUpdatePermission = await AreUpdatesIndividuallyAllowed(body);
        }

        return hasTicketUpdatePermission;
    }

    public async Task<bool> LinkTicketPermission(int ticketId)
    {
        //This is used to accomodate calls from outside the context of DorriRo
        if (_disableHttpAccessor)
        {
            return false;
        }

        // Linking needs EditTicket and then one of these, tried in order until one succeeds: being
        // the reporter, CreateIncident, or ViewTicket.
        var hasTicketUpdatePermission = await IsUserAllowedFeature(ticketId, new[] { "EditTicket" }, ResourceType.Group);
        if (hasTicketUpdatePermission)
        {
            var permission = await IsReporter(ticketId);
            if (!permission)
            {
                permission = await IsUserAllowedFeature(ticketId, new[] { "CreateIncident" });
            }
            if (!permission)
            {
                permission = await IsUserAllowedFeature(ticketId, new[] { "ViewTicket" });
            }

            hasTicketUpdatePermission = permission;
        }
        return hasTicketUpdatePermission;
    }

    public async Task<bool> SubmitTicketPermission(int ticketId, string newStatus, ExtendedTicketModel ticket)
    {
        string currentStatus = ticket.Status;
        // Example: draft to open needs only CreateIncident. Draft to pending or resolved needs
        // CreateIncident and EditStatus. Any other change, such as open to resolved, needs
        // EditStatus. Statuses compare ignoring case.
        if(AreActionCodesEqual(currentStatus, "draft") && AreActionCodesEqual(newStatus, "open"))
        {
            return await IsUserAllowedFeature(ticketId, new[] { "CreateIncident" });
        }
        else if (AreActionCodesEqual(currentStatus, "draft"))
        {
            if(AreActionCodesEqual(newStatus, "pending") || AreActionCodesEqual(newStatus, "resolved"))
            {
                var canCreate = await IsUserAllowedFeature(ticketId, new[] { "CreateIncident" });
                var edit = await IsUserAllowedFeature(ticketId, new[] { "EditStatus" });
                return canCreate && edit;
            }
        }
        return await IsUserAllowedFeature(ticketId, new[] { "EditStatus" });
    }

    /// <summary>
    /// True when the current user created the ticket, matched on any of three creator fields.
    /// CreationUser is parsed with new Guid, which throws on a non-Guid string.
    /// </summary>
    private bool ValidateUserAccess(ExtendedTicketModel ticket)
    {
        var userId = UserPublicId;
        return ticket.CreationUserId == userId
            || ticket.CreationUserPublicId == userId
            || new Guid(ticket.CreationUser) == userId;
    }

    private async Task<bool> IsReporter(int ticketId)
    {
        var userId = UserPublicId;
        var ticketModel = await GetPartialTicketModelById(ticketId);
        return ticketModel.ReporterPublicId == userId || ticketModel.ReporterId == userId;
    }
    
    /// <summary>
    /// Reads the UserId claim once and caches it. The identity must be a ClaimsIdentity with that
    /// claim holding a Guid; otherwise the null claim or Guid.Parse throws.
    /// </summary>
    private Guid UserPublicId
    {
        get
        {
            if (_userId.HasValue)
            {
                return _userId.Value;
            }

            var claim = ((ClaimsIdentity) _httpContextAccessor.HttpContext!.User.Identity!).Claims
                .FirstOrDefault(c => c.Type == "UserId");
            _userId = Guid.Parse(claim!.Value);

            return _userId.Value;
        }
    }

    /// <summary>
    /// Returns false at the first mapped change the user lacks permission for. Unmapped properties
    /// pass unchecked, and an empty list returns true.
    /// </summary>
    private async Task<bool> AreUpdatesIndividuallyAllowed(SubmitTicket body)
    {
        foreach(TicketUpdateData data in body.TicketData)
        {
            if (_ticketUpdatePermissionMap.TryGetValue(GetTicketUpdateMapKey(data), out string permission))
            {
                if (await IsUserAllowedFeature(body.TicketId, new[] { permission }))
                {
                    continue;
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Example: Property "reporterId" with a null Value gives "deleteReporterId" (DeleteReporter);
    /// with a value it gives "addReporterId" (EditReporter). Other properties pass through
    /// unchanged. Null data gives a key with no map entry.
    /// </summary>
    internal static string GetTicketUpdateMapKey(TicketUpdateData? data)
    {
        if (data == null)
        {
            return string.Empty;
        }
        if (!string.Equals(data.Property, "reporterId", StringComparison.OrdinalIgnoreCase))
        {
            return data.Property;
        }

        return data.Value == null ? "deleteReporterId" : "addReporterId";
    }

    /// <summary>
    /// Fetches the ticket once per instance, passing the user id and whether the identity is a
    /// workflow service. Later calls get the cached copy.
    /// </summary>
    private async Task<ExtendedTicketModel> GetPartialTicketModelById(int ticketId)
    {
        if (_tempTicket != null)
        {
            return _tempTicket;
        }

        var principal = _httpContextAccessor.HttpContext!.User;
        var userId = UserPublicId;

        var ticket = await _dorriRoTicketService.GetTicket(ticketId, userId, principal.Identity!.IsWorkflowService());

        _tempTicket = ticket;
        return ticket;
    }

    internal static bool AreActionCodesEqual(string s1, string s2)
    {
        return s1.Equals(s2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The group comes from the cached value, then the ticket's GroupId, then the hd-group-id
    /// header. A null result leaves HasValue false, so the next call resolves it again.
    /// </summary>
    private async Task<int?> GetGroupIdAsync(int ticketId)
    {
        if (_groupId.HasValue)
        {
            return _groupId;
        }

        _groupId = (await GetPartialTicketModelById(ticketId))?.GroupId;
        if (_groupId.HasValue)
        {
            return _groupId;
        }

        _groupId = GetGroupIdFromHeader();
        return _groupId;
    }

    private int? GetGroupIdFromHeader()
    {
        // A missing or non-numeric header gives null rather than an error.
        if (int.TryParse(_httpContextAccessor.HttpContext?.Request.Headers["hd-group-id"].FirstOrDefault(), out var groupId))
        {
            return groupId;
        }

        return null;
    }
}
