using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Services;

/// <summary>
/// The ticket operations of the ticket database ("im_" stored procedures), most answering the JSON the procedure
/// returns as one value. The connection is the repository's.
/// </summary>
internal class TicketsService : ITicketsService
{
    private const string LegacyReportedMethod = "api";
    private const string SspReportedMethod = "ssp";
    private const string IncidentReportedMethod = "workflow";

    private readonly IRepositoryProvider _repository;

    public TicketsService(IRepositoryProvider repository)
    {
        _repository = repository;
    }

    public string? TicketContextId { get; set; }

    public string GetSspTicketListData(Guid userId, TicketsParameters parameters) =>
        GetPage("im_GetSspTicketList", userId, parameters);

    public string GetTicketPageData(Guid userId, TicketsParameters parameters) =>
        GetPage("im_GetTicketPage", userId, parameters);

    public int DeleteTicket(Guid userId, int ticketId)
    {
        return ExecuteInt("im_DeleteTicket", User(userId), Int("@ticketId", ticketId));
    }

    public string GetTags(Guid userId)
    {
        return ExecuteScalar("im_GetTags", User(userId)).AsJsonArray(true);
    }

    public string GetTicketUserConfiguration(Guid userId)
    {
        return ExecuteString("im_GetTicketUserConfiguration", User(userId));
    }

    public string DeleteActivityFile(Guid userId, int activityId, int ticketId, string fileId)
    {
        return ExecuteString("im_DeleteActivity_File", User(userId), Int("@activityId", activityId), Int("@ticketId", ticketId),
            Text("@fileId", fileId));
    }

    public string GetEmailAttachmentFiles(Guid userId, int ticketId, int activityId)
    {
        return ExecuteScalar("im_GetActivity_EmailAttachmentFiles", User(userId), Int("@ticketId", ticketId),
            Int("@activityId", activityId)).AsJsonArray(true);
    }

    public int AttachFileToEmail(Guid userId, int activityId, int ticketId, string fileData)
    {
        return ExecuteInt("im_AttachFileToEmail", User(userId), Int("@activityId", activityId), Int("@ticketId", ticketId),
            Text("@fileData", fileData));
    }

    public string CreateManualReporter(Guid userId, ReporterManualUserModel? reporterUser)
    {
        return ExecuteString("im_CreateManualReporter", User(userId), Int("@groupId", reporterUser.GroupId),
            Text("@firstName", reporterUser.FirstName), Text("@lastName", reporterUser.LastName),
            Text("@email", reporterUser.Email), Text("@phone", reporterUser.Phone));
    }

    public string GetManualUsers(Guid userId)
    {
        return ExecuteScalar("im_GetManualReporters", User(userId)).AsJsonArray(true);
    }

    public void UpdateManualReporter(Guid userId, ReporterManualUserModel reporterUser)
    {
        // The reporter is named by its id, which must be a GUID.
        ExecuteInt("im_UpdateManualReporter", User(userId),
            new SqlParameter("@reporterId", Guid.Parse(reporterUser.ReporterId)) { SqlDbType = SqlDbType.UniqueIdentifier },
            Text("@firstName", reporterUser.FirstName), Text("@lastName", reporterUser.LastName),
            Text("@email", reporterUser.Email), Text("@phone", reporterUser.Phone));
    }

    public string CreateDraftTicket(Guid userId, DraftTicket? draftTicket)
    {
        return ExecuteString("im_CreateDraftTicket", User(userId), Int("@groupId", draftTicket.groupId),
            Text("@title", draftTicket.title), Text("@description", draftTicket.description));
    }

    public string CreateTicketLegacy(DraftTicketModel draftTicket, Guid userId) =>
        CreateTicket(draftTicket, userId, LegacyReportedMethod);

    public string GetWatchers(Guid userId, int ticketId)
    {
        // The watchers come as JSON objects joined by commas, or nothing when the ticket has none.
        return ExecuteString("im_GetWatchers", User(userId), Int("@ticketId", ticketId));
    }

    public int RemoveWatcher(Guid userId, WatcherUser watcherUser)
    {
        return ExecuteInt("im_RemoveWatcher", User(userId), Int("@ticketId", watcherUser.TicketId),
            new SqlParameter("@watcherId", watcherUser.WatcherId) { SqlDbType = SqlDbType.UniqueIdentifier });
    }

    public int UpdateTicket(Guid userId, SubmitTicket? ticketUpdate)
    {
        // The changed properties go as one JSON array of { Property, Value }.
        return ExecuteInt("im_UpdateTicket", User(userId), Int("@ticketId", ticketUpdate.TicketId),
            Text("@ticketData", JsonConvert.SerializeObject(ticketUpdate.TicketData ?? [])));
    }

    public string GetOverdueTickets() => ExecuteScalar("im_GetOverdueTickets").AsJsonArray(true);

    public int AddTicketLink(Guid userId, LinkTicket linkTicket) => Link("im_AddTicketLink", userId, linkTicket);

    public int UnlinkTicket(Guid userId, LinkTicket unlinkTicket) => Link("im_RemoveTicketLink", userId, unlinkTicket);

    public void DeleteActivity(Guid userId, int activityId)
    {
        ExecuteInt("im_DeleteActivity", User(userId), Int("@activityId", activityId));
    }

    public string GetTicketPrefix(int groupId) =>
        ExecuteString("im_GetTicketPrefix", Int("@groupId", groupId)) ?? string.Empty;

    int ITicketsService.SubmitTicket(Guid userId, int ticketId, string? status)
    {
        return ExecuteInt("im_SubmitTicket", User(userId), Int("@ticketId", ticketId), Text("@status", status));
    }

    string ITicketsService.GetTicketWorkStatus(int ticketId, Guid userId)
    {
        return ExecuteString("im_GetTicketWorkStatus", User(userId), Int("@ticketId", ticketId));
    }

    int ITicketsService.RemoveTag(Guid userId, int id, int tagId) => Tag("im_RemoveTicketTag", userId, id, tagId);

    int ITicketsService.AddTag(Guid userId, int id, int tagId) => Tag("im_AddTicketTag", userId, id, tagId);

    string ITicketsService.SearchTicketsForPrivacy(Guid userId, string? searchString)
    {
        return ExecuteScalar("im_SearchTicketsForPrivacy", User(userId), Text("@searchString", searchString)).AsJsonArray(true);
    }

    int ITicketsService.FetchTicketsCountForPrivacy(Guid userId, int noOfDays) => Privacy("im_GetTicketsCountForPrivacy", userId, noOfDays);

    int ITicketsService.PurgeTicketsForPrivacy(Guid userId, int noOfDays) => Privacy("im_PurgeTicketsForPrivacy", userId, noOfDays);

    int ITicketsService.PurgeSingleTicketForPrivacy(Guid userId, int ticketId)
    {
        return ExecuteInt("im_PurgeTicketForPrivacy", User(userId), Int("@ticketId", ticketId));
    }

    Task<int> ITicketsService.AnonymizeUser(Guid userId, string userIds)
    {
        return Task.FromResult(ExecuteInt("im_AnonymizeUsers", User(userId), Text("@userIds", userIds)));
    }

    TicketModel ITicketsService.CreateSSPTicket(DraftTicketModel draftTicket, Guid userId)
    {
        // A self-service portal user reports the ticket for themselves.
        draftTicket.ReporterId = userId;
        return JsonConvert.DeserializeObject<TicketModel>(CreateTicket(draftTicket, userId, SspReportedMethod));
    }

    TicketModel ITicketsService.CreateIncidentTicket(DraftTicketModel draftTicket, Guid userId) =>
        JsonConvert.DeserializeObject<TicketModel>(CreateTicket(draftTicket, userId, IncidentReportedMethod));

    private string CreateTicket(DraftTicketModel draftTicket, Guid userId, string reportedMethod)
    {
        // Without a group the ticket goes to the default group 1, as the controllers assume.
        return ExecuteString("im_CreateTicket", User(userId), Int("@groupId", draftTicket.GroupId ?? 1),
            Text("@title", draftTicket.Title), Text("@description", draftTicket.Description),
            Text("@priority", draftTicket.Priority),
            new SqlParameter("@reporterId", (object?)draftTicket.ReporterId ?? DBNull.Value) { SqlDbType = SqlDbType.UniqueIdentifier },
            Text("@reportedMethod", reportedMethod));
    }

    private string GetPage(string procedure, Guid userId, TicketsParameters parameters)
    {
        return ExecuteString(procedure, User(userId), Int("@skip", parameters.Skip), Int("@take", parameters.Take),
            Text("@sort", parameters.Order), Text("@filter", parameters.Filter),
            Text("@groups", parameters.Groups is null ? null : string.Join(",", parameters.Groups)));
    }

    private int Link(string procedure, Guid userId, LinkTicket link)
    {
        return ExecuteInt(procedure, User(userId), Int("@ticketId", link.TicketId), Int("@linkedTicketId", link.LinkedTicketId));
    }

    private int Tag(string procedure, Guid userId, int ticketId, int tagId)
    {
        return ExecuteInt(procedure, User(userId), Int("@ticketId", ticketId), Int("@tagId", tagId));
    }

    private int Privacy(string procedure, Guid userId, int noOfDays)
    {
        // Only tickets older than noOfDays days are counted or purged.
        return ExecuteInt(procedure, User(userId), Int("@noOfDays", noOfDays));
    }

    private static SqlParameter User(Guid userId) => new("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier };

    private static SqlParameter Int(string name, int value) => new(name, value) { SqlDbType = SqlDbType.Int };

    private static SqlParameter Text(string name, string? value) => new(name, (object?)value ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar };

    private string ExecuteString(string procedure, params SqlParameter[] parameters)
    {
        var value = ExecuteScalar(procedure, parameters);
        return value is null or DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The number the procedure answers, or -1 when it answers nothing.
    /// </summary>
    private int ExecuteInt(string procedure, params SqlParameter[] parameters)
    {
        var value = ExecuteScalar(procedure, parameters);
        return value is null or DBNull ? -1 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    private object ExecuteScalar(string procedure, params SqlParameter[] parameters)
    {
        using var connection = new SqlConnection(_repository.ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = procedure;
        command.Parameters.AddRange(parameters);
        return command.ExecuteScalar();
    }
}
