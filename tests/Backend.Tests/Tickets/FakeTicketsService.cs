using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;

namespace Backend.Tests.Tickets;

/// <summary>
/// The ticket database's ticket operations, faked: each call is handed to the given handler (which records and answers it).
/// A class rather than a proxy, because the interface has internal members.
/// </summary>
internal sealed class FakeTicketsService(Func<string, object[], Type, object> call) : ITicketsService
{
    private T Call<T>(string name, params object[] args) => (T)(call(name, args, typeof(T)) ?? default(T));

    public string TicketContextId { get; set; }
    public string GetSspTicketListData(Guid userId, TicketsParameters parameters) => Call<string>(nameof(GetSspTicketListData), userId, parameters);
    public string GetTicketPageData(Guid userId, TicketsParameters parameters) => Call<string>(nameof(GetTicketPageData), userId, parameters);
    public int DeleteTicket(Guid userId, int ticketId) => Call<int>(nameof(DeleteTicket), userId, ticketId);
    public string GetTags(Guid userId) => Call<string>(nameof(GetTags), userId);
    public string GetTicketUserConfiguration(Guid userId) => Call<string>(nameof(GetTicketUserConfiguration), userId);
    public string DeleteActivityFile(Guid userId, int activityId, int ticketId, string fileId) => Call<string>(nameof(DeleteActivityFile), userId, activityId, ticketId, fileId);
    public string GetEmailAttachmentFiles(Guid userId, int ticketId, int activityId) => Call<string>(nameof(GetEmailAttachmentFiles), userId, ticketId, activityId);
    public int AttachFileToEmail(Guid userId, int activityId, int ticketId, string fileData) => Call<int>(nameof(AttachFileToEmail), userId, activityId, ticketId, fileData);
    public string CreateManualReporter(Guid userId, ReporterManualUserModel reporterUser) => Call<string>(nameof(CreateManualReporter), userId, reporterUser);
    public string GetManualUsers(Guid userId) => Call<string>(nameof(GetManualUsers), userId);
    public void UpdateManualReporter(Guid userId, ReporterManualUserModel reporterUser) => Call<object>(nameof(UpdateManualReporter), userId, reporterUser);
    public string CreateDraftTicket(Guid userId, DraftTicket draftTicket) => Call<string>(nameof(CreateDraftTicket), userId, draftTicket);
    public string CreateTicketLegacy(DraftTicketModel draftTicket, Guid userId) => Call<string>(nameof(CreateTicketLegacy), draftTicket, userId);
    public string GetWatchers(Guid userId, int ticketId) => Call<string>(nameof(GetWatchers), userId, ticketId);
    public int RemoveWatcher(Guid userId, WatcherUser watcherUser) => Call<int>(nameof(RemoveWatcher), userId, watcherUser);
    public int UpdateTicket(Guid userId, SubmitTicket ticketUpdate) => Call<int>(nameof(UpdateTicket), userId, ticketUpdate);
    public string GetOverdueTickets() => Call<string>(nameof(GetOverdueTickets));
    public int AddTicketLink(Guid userId, LinkTicket linkTicket) => Call<int>(nameof(AddTicketLink), userId, linkTicket);
    public int UnlinkTicket(Guid userId, LinkTicket unlinkTicket) => Call<int>(nameof(UnlinkTicket), userId, unlinkTicket);
    public void DeleteActivity(Guid userId, int activityId) => Call<object>(nameof(DeleteActivity), userId, activityId);
    public string GetTicketPrefix(int groupId) => Call<string>(nameof(GetTicketPrefix), groupId);
    int ITicketsService.SubmitTicket(Guid userId, int ticketId, string status) => Call<int>("SubmitTicket", userId, ticketId, status);
    string ITicketsService.GetTicketWorkStatus(int ticketId, Guid userId) => Call<string>("GetTicketWorkStatus", ticketId, userId);
    int ITicketsService.RemoveTag(Guid userId, int id, int tagId) => Call<int>("RemoveTag", userId, id, tagId);
    int ITicketsService.AddTag(Guid userId, int id, int tagId) => Call<int>("AddTag", userId, id, tagId);
    string ITicketsService.SearchTicketsForPrivacy(Guid userId, string searchString) => Call<string>("SearchTicketsForPrivacy", userId, searchString);
    int ITicketsService.FetchTicketsCountForPrivacy(Guid userId, int noOfDays) => Call<int>("FetchTicketsCountForPrivacy", userId, noOfDays);
    int ITicketsService.PurgeTicketsForPrivacy(Guid userId, int noOfDays) => Call<int>("PurgeTicketsForPrivacy", userId, noOfDays);
    int ITicketsService.PurgeSingleTicketForPrivacy(Guid userId, int ticketId) => Call<int>("PurgeSingleTicketForPrivacy", userId, ticketId);
    Task<int> ITicketsService.AnonymizeUser(Guid userId, string userIds) => Task.FromResult(Call<int>("AnonymizeUser", userId, userIds));
    TicketModel ITicketsService.CreateSSPTicket(DraftTicketModel draftTicket, Guid userId) => Call<TicketModel>("CreateSSPTicket", draftTicket, userId);
    TicketModel ITicketsService.CreateIncidentTicket(DraftTicketModel draftTicket, Guid userId) => Call<TicketModel>("CreateIncidentTicket", draftTicket, userId);
}
