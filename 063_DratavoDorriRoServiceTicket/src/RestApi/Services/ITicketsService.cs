/*
 * Declares a ticket service marked obsolete. Most members take the acting user id and return a
 * string or an integer, and TicketContextId is a settable nullable property. Members declared
 * internal cover submission, tags, privacy search, counting and purging, user anonymization, and
 * creating SSP and incident tickets, and they are reachable only from within the assembly.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Services;

using System;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;

[Obsolete("Prefer using the DorriRoTicketService.")]
public interface ITicketsService
{
    string? TicketContextId { get; set; }

    string GetSspTicketListData(Guid userId, TicketsParameters parameters);
    string GetTicketPageData(Guid userId, TicketsParameters parameters);

    int DeleteTicket(Guid userId, int ticketId);
    string GetTags(Guid userId);
    string GetTicketUserConfiguration(Guid userId);
    string DeleteActivityFile(Guid userId, int activityId, int ticketId, string fileId);
    string GetEmailAttachmentFiles(
        Guid userId,
        int ticketId,
        int activityId);
    /// <summary>
    /// Takes activityId before ticketId, the reverse of GetEmailAttachmentFiles, so arguments must
    /// be passed with care.
    /// </summary>
    int AttachFileToEmail(
        Guid userId,
        int activityId,
        int ticketId,
        string fileData);
    /// <summary>
    /// reporterUser may be null here but not in UpdateManualReporter.
    /// </summary>
    string CreateManualReporter(Guid userId, ReporterManualUserModel? reporterUser);
    string GetManualUsers(Guid userId);
    void UpdateManualReporter(Guid userId, ReporterManualUserModel reporterUser);
    string CreateDraftTicket(Guid userId, DraftTicket? draftTicket);
    /// <summary>
    /// Takes the draft before the user id, unlike most members.
    /// </summary>
    string CreateTicketLegacy(DraftTicketModel draftTicket, Guid userId);
    string GetWatchers(Guid userId, int ticketId);
    int RemoveWatcher(Guid userId, WatcherUser watcherUser);
    int UpdateTicket(Guid userId, SubmitTicket? ticketUpdate);
    string GetOverdueTickets();
    int AddTicketLink(Guid userId, LinkTicket linkTicket);
    int UnlinkTicket(Guid userId, LinkTicket unlinkTicket);
    void DeleteActivity(Guid userId, int activityId);
    string GetTicketPrefix(int groupId);

    internal int SubmitTicket(Guid userId, int ticketId, string? status);
    internal string GetTicketWorkStatus(int ticketId, Guid userId);
    internal int RemoveTag(Guid userId, int id, int tagId);
    internal int AddTag(Guid userId, int id, int tagId);
    internal string SearchTicketsForPrivacy(Guid userId, string? searchString);
    internal int FetchTicketsCountForPrivacy(Guid userId, int noOfDays);
    internal int PurgeTicketsForPrivacy(Guid userId, int noOfDays);
    internal int PurgeSingleTicketForPrivacy(Guid userId, int ticketId);
    /// <summary>
    /// The only asynchronous member; the users to anonymize arrive together in one string.
    /// </summary>
    internal Task<int> AnonymizeUser(Guid userId, string userIds);
    internal TicketModel CreateSSPTicket(DraftTicketModel draftTicket, Guid userId);
    internal TicketModel CreateIncidentTicket(DraftTicketModel draftTicket, Guid userId);
}
