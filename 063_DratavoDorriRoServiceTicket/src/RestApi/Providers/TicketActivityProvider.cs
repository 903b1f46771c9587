/*
 * Reads and writes ticket activities in SQL Server only through stored procedures, opening a fresh
 * connection per call from the connection string given to the constructor. Most create methods
 * give the incoming model a new ReferenceId and pick a procedure by activity type, capture type or
 * ticket presence. They then fill parameters from the model and copy the id the procedure returns
 * into the model's ActivityId, and the email, note and remote-control methods skip the database
 * when the user id is Guid.Empty. Device ids go through GetMobicontrolDeviceId before they are
 * stored, and the two read methods hand their reader to ReadFromReader, which rebuilds JSON split
 * across rows into ActivityEntity objects. Bulk deletes and sync-status updates send id lists as
 * table-valued parameters, and AcquireTicketSyncLock asks the database for a named lock per
 * ticket.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Holds no state besides the connection string, so calls share nothing; each call's connection and
/// command are disposed by await using when that call ends.
/// </summary>
internal class TicketActivityProvider : ITicketActivityProvider
{
    /// <summary>
    /// Used unchanged for every connection; no connection is kept open between calls.
    /// </summary>
    private readonly string _connectionString;
    /// <summary>
    /// Device ids starting with this prefix are rewritten by GetMobicontrolDeviceId; any other id
    /// is stored exactly as given.
    /// </summary>
    private const string McDeviceIdPrefix = "eMC";
    /// <summary>
    /// Format template with three slots: the prefix, a captured run of digits, and after the hyphen
    /// a captured remainder; GetRegexMatchingPattern fills it in.
    /// </summary>
    private const string McDeviceIdRegex = @"{0}{1}-{2}";

    public TicketActivityProvider(string connectionString)
    {
        // Not checked here; an unusable string only fails when a method opens its connection.
        _connectionString = connectionString;
    }

    /// <summary>
    /// Returns a list of Activities.
    /// </summary>
    /// <param name="ticketId">Id of the ticket.</param>
    /// <param name="activityId">Id of the activity.</param>
    /// <returns>List of Activies</returns>
    public async Task<IEnumerable<ActivityEntity>> GetActivity(int? ticketId = null, int? activityId = null)
    {
        // The connection and command live only for this call and are disposed after the return
        // expression has been evaluated.
        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_GetTicket_Activities";
        // Both ids are optional and default to null; each parameter is sent either way, typed as
        // int.
        command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@activityId", activityId) { SqlDbType = SqlDbType.Int });
        await using SqlDataReader reader = await command.ExecuteReaderAsync();

        // ReadFromReader drains the reader into a list before returning, and must keep doing so:
        // the reader and connection are disposed as soon as this method returns, so a lazily read
        // sequence would read from a closed reader.
        return ReadFromReader(reader);
    }

    /// <summary>
    /// Returns a list of Activities.
    /// </summary>
    /// <param name="activityIds">Id of the Activities.</param>
    /// <param name="ticketId">Id of the ticket.</param>
    /// <returns>List of Activies</returns>
    public async Task<IEnumerable<ActivityEntity>> GetActivitiesByReferenceIds(IEnumerable<Guid> activityIds, int? ticketId = null)
    {
        // Build data table from current list of activity reference IDs
        DataTable dtActivityIds = new();
        // One Guid column named Id is what the table-valued @activityIds parameter receives; an
        // empty id list still sends an empty table, and duplicate ids become duplicate rows.
        dtActivityIds.Columns.Add("Id", typeof(Guid));
        foreach (Guid activityId in activityIds)
        {
            dtActivityIds.Rows.Add(activityId);
        }

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_GetActivities";
        command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
        // Structured sends the whole DataTable as a table-valued parameter in one round trip
        // instead of one call per id.
        command.Parameters.Add(new SqlParameter("@activityIds", dtActivityIds) { SqlDbType = SqlDbType.Structured });
        await using SqlDataReader reader = await command.ExecuteReaderAsync();

        return ReadFromReader(reader);
    }

    /// <summary>
    /// Creates an activity "attachment".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <param name="attachment"></param>
    /// <returns></returns>
    public async Task<AttachmentActivityModel> CreateActivityAttachment(Guid? userId, int ticketId, AttachmentActivityModel attachment)
    {
        string storedProc;
        // Exact, case-sensitive string match: for example "Attachment" or "oiReport" fall to the
        // default branch and throw before any connection is opened.
        switch (attachment.ActivityType)
        {
            case "attachment":
                storedProc = "im_CreateActivity_Attachment";
                break;
            case "oireport":
                storedProc = "im_CreateActivity_OiReport";
                break;
            case "oitable":
                storedProc = "im_CreateActivity_OiTable";
                break;
            default:
                throw new ArgumentException($"AttachmentType: {attachment.ActivityTypeId}");
        }

        // The new ReferenceId is written into the caller's model, so the returned object carries
        // it together with the new ActivityId.
        attachment.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = storedProc;
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@referenceId", attachment.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@desc", attachment.Description) { SqlDbType = SqlDbType.NVarChar });
        // Guid.Parse throws FormatException on a FileId that is not a Guid; this happens after the
        // connection opens but before the procedure runs, so nothing is written.
        command.Parameters.Add(new SqlParameter("@fileId", Guid.Parse(attachment.FileId)) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@fileName", attachment.FileName) { SqlDbType = SqlDbType.NVarChar });
        // Filled from FileName as well, so the file name and display name columns receive the same
        // text.
        command.Parameters.Add(new SqlParameter("@displayName", attachment.FileName) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@fileSize", attachment.FileSize) { SqlDbType = SqlDbType.BigInt });
        command.Parameters.Add(new SqlParameter("@externalUserId", attachment.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
        // Added only for a positive ticket id, so 0 or a negative value creates the attachment
        // with no ticket parameter at all.
        if (ticketId > 0)
        {
            command.Parameters.AddWithValue("ticketId", ticketId);
        }

        // ExecuteScalar yields the first column of the first row; the direct cast needs the
        // procedure to return an int there.
        attachment.ActivityId = (int)command.ExecuteScalar();

        return attachment;
    }

    /// <summary>
    /// Creates an "device snapshot" activity.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<DeviceCaptureActivityModel> CreateActivityDeviceCapture(Guid? userId, int ticketId, DeviceCaptureActivityModel dc)
    {
        string storedProc;
        // Two modes: an existing ActivityId plus file data appends a file to that activity;
        // otherwise a new capture activity is created by CaptureTypes. For example ActivityId 12
        // with FileData set goes to im_AddActivityFile even when CaptureTypes is Recording.
        if (dc.ActivityId.HasValue && dc.FileData != null)
        { 
            storedProc = "im_AddActivityFile"; 
        }
        else
        {
            // Any CaptureTypes value other than these four throws ArgumentException before a
            // connection is opened.
            switch (dc.CaptureTypes)
            {
                case DeviceCaptureActivityTypes.Recording:
                    storedProc = "im_CreateActivity_DeviceVideo";
                    break;
                case DeviceCaptureActivityTypes.SessionLog:
                    storedProc = "im_CreateActivity_DeviceLog";
                    break;
                case DeviceCaptureActivityTypes.Screenshot:
                    storedProc = "im_CreateActivity_DeviceScreen";
                    break;
                case DeviceCaptureActivityTypes.AudioRecording:
                    // Audio recordings share the video procedure; they are told apart by the
                    // @hasAudio flag added further down.
                    storedProc = "im_CreateActivity_DeviceVideo"; 
                    break;
                default:
                    throw new ArgumentException($"CaptureTypes: {dc.CaptureTypes}");
            }
        }

        // Set in both modes, but only the create procedures receive it; in append mode the model
        // still leaves with a new ReferenceId that was never sent.
        dc.ReferenceId = Guid.NewGuid();

        int deviceCaptureId = -1;

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = storedProc;
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });

        // The append procedure takes neither a reference id nor an external user id, so both are
        // left off for it.
        if (storedProc != "im_AddActivityFile")
        {
            command.Parameters.Add(new SqlParameter("@referenceId", dc.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@externalUserId", dc.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
        }

        // Update case
        if (dc.ActivityId.HasValue && dc.FileData != null)
        {
            // In append mode the ticket id is sent as given, even when it is zero, unlike the
            // create branch below.
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@fileData", dc.FileData) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@activityId", dc.ActivityId) { SqlDbType = SqlDbType.Int });
        }
        else
        {
            if (ticketId > 0)
            {
                command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            }

            // On creation, file data is sent only for screenshots; for recordings, logs and audio
            // any FileData is dropped.
            if (dc.FileData != null && dc.CaptureTypes == DeviceCaptureActivityTypes.Screenshot)
            {
                command.Parameters.Add(new SqlParameter("@fileData", dc.FileData) { SqlDbType = SqlDbType.NVarChar });
            }

            // A null description is sent as an empty string rather than as SQL NULL.
            command.Parameters.Add(new SqlParameter("@desc", dc.Description ?? string.Empty) { SqlDbType = SqlDbType.NVarChar });
            // A prefixed device id is reduced to its suffix before storing; see
            // GetMobicontrolDeviceId.
            string mcDeviceId = GetMobicontrolDeviceId(dc.DeviceId);
            command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });
            if (dc.CaptureTypes == DeviceCaptureActivityTypes.AudioRecording)
            {
                // The value 1 marks the shared video procedure's new row as audio.
                command.Parameters.Add(new SqlParameter("@hasAudio", 1) { SqlDbType = SqlDbType.Bit });
            }
        }

        // Capture ID
        deviceCaptureId = (int)command.ExecuteScalar();
        // Overwritten in both modes, so in append mode ActivityId becomes whatever the procedure
        // returns, not necessarily the id that was sent.
        dc.ActivityId = deviceCaptureId;

        return dc;
    }

    /// <summary>
    /// Creates an inbound email activity.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <param name="ie"></param>
    /// <returns></returns>
    public async Task<InboundEmailActivityModel> CreateActivityInboundEmail(Guid userId, int ticketId, InboundEmailActivityModel ie)
    {
        // Stays -1 when the insert is skipped or the procedure returns NULL.
        int ieActivityId = -1;
        ie.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_InboundEmail";
        // With an empty user id no parameters are added and the procedure never runs; the model
        // comes back with ActivityId -1 and a new ReferenceId.
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@referenceId", ie.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            // A fixed tag, not text taken from the email.
            command.Parameters.Add(new SqlParameter("@desc", "inboundemail") { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@status", ie.Status) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@body", ie.Body) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@subject", ie.Subject) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@senderId", ie.SenderId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@isHtml", ie.IsHtml) { SqlDbType = SqlDbType.Bit });
            command.Parameters.Add(new SqlParameter("@externalUserId", ie.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
            if (ie.FileData != null)
            {
                // Optional: the parameter is left off entirely when there is no file data.
                command.Parameters.Add(new SqlParameter("@fileData", ie.FileData) { SqlDbType = SqlDbType.NVarChar });
            }

            var result = command.ExecuteScalar();

            // DBNull maps to -1; any other value must be an int for the cast to succeed.
            ieActivityId = result.Equals(DBNull.Value) ? -1 : (int)result;
        }

        ie.ActivityId = ieActivityId;
        return ie;
    }

    /// <summary>
    /// Updates an inbound email activity.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <param name="ie"></param>
    /// <returns></returns>
    public async Task<InboundEmailActivityModel> UpdateActivityInboundEmail(Guid userId, int ticketId, InboundEmailActivityModel ie)
    {
        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivity_InboundEmail";
        // Empty user id skips the update, and the model is returned unchanged.
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@activityId", ie.ActivityId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@status", ie.Status) { SqlDbType = SqlDbType.NVarChar });

            command.ExecuteNonQuery();
        }
        return ie;
    }

    /// <summary>
    /// Creates an activity "note".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<NoteActivityModel> CreateActivityNote(Guid userId, int ticketId, NoteActivityModel note)
    {
        int noteId = -1;
        note.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_Note";
        // Same guard as the email methods: Guid.Empty returns the note with ActivityId -1 and
        // nothing written.
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@referenceId", note.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
            // The note's text is stored through the description parameter.
            command.Parameters.Add(new SqlParameter("@desc", note.NoteText) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@isPrivate", note.IsPrivate) { SqlDbType = SqlDbType.Bit });
            command.Parameters.Add(new SqlParameter("@isResolution", note.IsResolution) { SqlDbType = SqlDbType.Bit });
            command.Parameters.Add(new SqlParameter("@externalUserId", note.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });

            var result = command.ExecuteScalar();

            noteId = result.Equals(DBNull.Value) ? -1 : (int)result;
        }

        note.ActivityId = noteId;

        return note;
    }

    /// <summary>
    /// Updates an activity "note".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <param name="note"></param>
    /// <returns></returns>
    public async Task<NoteActivityModel> UpdateActivityNote(Guid userId, int ticketId, NoteActivityModel note)
    {
        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivity_Note";
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@desc", note.NoteText) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@activityId", note.ActivityId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@isPrivate", note.IsPrivate) { SqlDbType = SqlDbType.Bit });
            command.Parameters.Add(new SqlParameter("@isResolution", note.IsResolution) { SqlDbType = SqlDbType.Bit });

            // The scalar result is discarded; the returned note is the object that was passed in.
            command.ExecuteScalar();
        }
        return note;
    }

    /// <summary>
    /// Creates an outbound email activity.
    /// </summary>
    /// <param name="ticketId"></param>
    /// <param name="oe"></param>
    /// <returns></returns>
    public async Task<OutboundEmailActivityModel> CreateActivityOutboundEmail(Guid userId, int ticketId, OutboundEmailActivityModel oe)
    {
        int oeActivityId = -1;
        oe.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_OutboundEmail";
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@referenceId", oe.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            // Fixed tag, matching the inbound method's pattern.
            command.Parameters.Add(new SqlParameter("@desc", "outboundemail") { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@status", oe.Status) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@body", oe.Body) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@externalUserId", oe.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });

            var result = command.ExecuteScalar();

            oeActivityId = result.Equals(DBNull.Value) ? -1 : (int)result;
        }
        oe.ActivityId = oeActivityId;

        return oe;
    }

    /// <summary>
    /// Updates an outbound email activity.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="oe"></param>
    /// <returns></returns>
    public async Task<OutboundEmailActivityModel> UpdateActivityOutboundEmail(Guid userId, OutboundEmailActivityModel oe)
    {
        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivity_OutboundEmail";
        // No ticket id is sent; the activity is identified only by ActivityId.
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@activityId", oe.ActivityId) { SqlDbType = SqlDbType.Int });
            command.Parameters.Add(new SqlParameter("@status", oe.Status) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@body", oe.Body) { SqlDbType = SqlDbType.NVarChar });

            command.ExecuteNonQuery();
        }
        return oe;
    }

    /// <summary>
    /// Creates an activity "device rc".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<RemoteControlActivityModel> CreateActivityDeviceRemoteControl(Guid? userId, int ticketId, RemoteControlActivityModel rc)
    {
        rc.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_DeviceRc";
        // userId is nullable here: null is not equal to Guid.Empty and passes, sending a null
        // @userId; only an explicit Guid.Empty skips the insert.
        if (userId != Guid.Empty)
        {
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@referenceId", rc.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
            string mcDeviceId = GetMobicontrolDeviceId(rc.DeviceId);
            command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });
            command.Parameters.Add(new SqlParameter("@externalUserId", rc.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
            // With a ticket the activity is tagged "rc" and linked to it; with ticketId 0 or less
            // it is tagged "standalonerc" and sent with no ticket parameter.
            if (ticketId > 0)
            {
                command.Parameters.Add(new SqlParameter("@desc", "rc") { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            }
            else
            {
                command.Parameters.Add(new SqlParameter("@desc", "standalonerc") { SqlDbType = SqlDbType.NVarChar });
            }

            // No id is read back, so ActivityId on the returned model is left as the caller set
            // it.
            command.ExecuteNonQuery();
        }
        return rc;
    }

    /// <summary>
    /// Example: "eMC12-dev-7" returns "dev-7"; "eMC12" with no hyphen or "eMCx-1" with no digits
    /// return an empty string; "abc" is returned unchanged.
    /// </summary>
    private static string GetMobicontrolDeviceId(string mcDeviceId)
    {
        if (mcDeviceId.StartsWith(McDeviceIdPrefix))
        {
            // The two-second timeout makes a slow match throw RegexMatchTimeoutException instead
            // of blocking; the exception is not caught here.
            Match match = Regex.Match(mcDeviceId, GetRegexMatchingPattern(), RegexOptions.None, TimeSpan.FromSeconds(2));
            var returnVal = string.Empty;
            // Groups holds group 0 plus the two captures, so a successful match of this pattern
            // always has three.
            if (match.Success && match.Groups.Count == 3)
            {
                // Digits that overflow int, such as "eMC99999999999-a", fail TryParse and give an
                // empty string even though the regex matched.
                if (int.TryParse(match.Groups[1].Value, out _))
                {
                    returnVal = match.Groups[2].Value;
                }
            }
            return returnVal;
        }
        return mcDeviceId;
    }

    /// <summary>
    /// Produces ^eMC(\d+)-(.+)$; the anchors force the whole id to match, and invariant culture
    /// keeps the formatting independent of the thread culture.
    /// </summary>
    private static string GetRegexMatchingPattern() => "^" + string.Format(CultureInfo.InvariantCulture, McDeviceIdRegex, McDeviceIdPrefix, @"(\d+)", @"(.+)") + "$";
  
    /// <summary>
    /// Creates an activity "device snapshot".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<SnapshotActivityModel> CreateActivityDeviceSnapshot(Guid userId, int ticketId, SnapshotActivityModel ss)
    {
        ss.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_DeviceSnapshot";
        // The device id is normalised the same way as in the capture and remote-control methods.
        var mcDeviceId = GetMobicontrolDeviceId(ss.DeviceId);
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@referenceId", ss.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
        // The DBNull.Value fallback sends SQL NULL for a missing description, unlike the capture
        // method, which sends an empty string.
        command.Parameters.Add(new SqlParameter("@desc", ss.Description ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });
        command.Parameters.Add(new SqlParameter("@data", ss.Details) { SqlDbType = SqlDbType.NVarChar });
        // DateTime2 keeps the full .NET DateTime range and precision that the older SQL datetime
        // type would narrow.
        command.Parameters.Add(new SqlParameter("@snapshotDate", ss.SnapshotDate) { SqlDbType = SqlDbType.DateTime2 });
        command.Parameters.Add(new SqlParameter("@externalUserId", ss.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
        // Unlike the email and note methods there is no user-id check, so the insert runs for any
        // userId.
        var result = command.ExecuteScalar();

        int ssId = result.Equals(DBNull.Value) ? -1 : (int)result;
        ss.ActivityId = ssId;

        return ss;
    }

    /// <summary>
    /// Updates the description for an activity "device snapshot".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<SnapshotActivityModel> UpdateActivityDeviceSnapshot(Guid userId, int ticketId, SnapshotActivityModel ss)
    {
        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivity_Snapshot";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@activityId", ss.ActivityId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@desc", ss.Description) { SqlDbType = SqlDbType.NVarChar });
        // The id returned by the update replaces ActivityId, so a NULL result leaves the model
        // holding -1.
        var result = command.ExecuteScalar();

        int ssId = result.Equals(DBNull.Value) ? -1 : (int)result;
        ss.ActivityId = ssId;

        return ss;
    }

    /// <summary>
    /// Creates an activity "workbench session".
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="ticketId"></param>
    /// <returns></returns>
    public async Task<WorkbenchSessionActivityModel> CreateActivityWorkbenchSession(Guid userId, int ticketId, WorkbenchSessionActivityModel wb)
    {
        wb.ReferenceId = Guid.NewGuid();

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_CreateActivity_WorkbenchSession";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@referenceId", wb.ReferenceId) { SqlDbType = SqlDbType.UniqueIdentifier });
        // The ticket id is always sent, even when it is 0, and no description is passed for this
        // activity type.
        command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@externalUserId", wb.ExternalUserId) { SqlDbType = SqlDbType.NVarChar });
        var result = command.ExecuteScalar();

        // DBNull maps to -1, as in the other create methods.
        int wbId = result.Equals(DBNull.Value) ? -1 : (int)result;
        wb.ActivityId = wbId;

        return wb;
    }

    /// <summary>
    /// Updates the description for an activity.
    /// </summary>
    /// <param name="userId">Current user.</param>
    /// <param name="activity">Activity to update.</param>
    /// <returns></returns>
    public async Task<ActivityModel> UpdateActivityDescription(Guid userId, ActivityModel activity)
    {
        // A zero ActivityId counts as missing and raises the same ArgumentNullException as a null
        // activity, before any connection is opened.
        if (activity == null || activity.ActivityId == 0)
        {
            throw new ArgumentNullException(nameof(activity));
        }

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivity";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@activityId", activity.ActivityId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@desc", activity.Description) { SqlDbType = SqlDbType.NVarChar });
        // The result is ignored; the caller's activity is returned as passed in, not re-read from
        // the database.
        command.ExecuteScalar();

        return activity;
    }

    /// <summary>
    /// Deletes a list of activities from the database.
    /// </summary>
    /// <param name="activityIds">List of activity Ids to delete.</param>
    /// <returns></returns>
    public async Task<int> DeleteActivities(Guid userId, IEnumerable<int> activityIds)
    {
        DataTable activityIdTable = new();
        // An int Id column feeds the table-valued parameter; an empty list still sends an empty
        // table.
        activityIdTable.Columns.Add("Id", typeof(int));
        foreach (var activityId in activityIds)
        {
            activityIdTable.Rows.Add(activityId);
        }

        await using SqlConnection connection = new(_connectionString);
        await connection.OpenAsync();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_DeleteActivities";
        command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
        command.Parameters.Add(new SqlParameter("@activityIds", activityIdTable) { SqlDbType = SqlDbType.Structured });

        await command.ExecuteScalarAsync();

        // Always 1 once the procedure completes; failures surface as exceptions, and the number of
        // deleted rows is not reported.
        return 1;
    }

    /// <summary>
    /// Updates the sync status of a list of activities.
    /// </summary>
    /// <param name="activityIds">List of activity Ids to update.</param>
    /// <param name="syncStatus">Sync Status to update the activity to.</param>
    /// <returns></returns>
    public async Task<int> UpdateActivitySyncStatus(IEnumerable<Guid> activityIds, SyncStatus syncStatus)
    {
        // Build data table from current list of activity reference IDs
        DataTable dtRowIds = new();
        dtRowIds.Columns.Add("Id", typeof(Guid));
        foreach (Guid activityId in activityIds)
        {
            dtRowIds.Rows.Add(activityId);
        }

        await using SqlConnection connection = new(_connectionString);
        connection.Open();

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_UpdateActivitySyncStatus";
        command.Parameters.Add(new SqlParameter("@activityIds", dtRowIds) { SqlDbType = SqlDbType.Structured });
        // The enum is cast to int and sent as TinyInt, so status values must lie between 0 and
        // 255.
        command.Parameters.Add(new SqlParameter("@syncStatus", (int)syncStatus) { SqlDbType = SqlDbType.TinyInt });
        // Returns the affected-row count reported by the server, which is -1 when the procedure
        // suppresses row counts.
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Acquires a ticket sync lock
    /// </summary>
    /// <param name="ticketId">Ticket id</param>
    /// <returns>boolean indicating whether lock acquired or not</returns>
    public async Task<bool> AcquireTicketSyncLock(int ticketId)
    {
        await using SqlConnection connection = new(_connectionString);

        // One lock name per ticket, for example ticket 42 gives "im_ticket_42"; invariant culture
        // keeps the digits plain whatever the thread culture.
        var lockName = "im_ticket_" + ticketId.ToString(CultureInfo.InvariantCulture);

        connection.Open();

        // Acquire a session Lock to prevent multiple clients performing syncs for the same
        // ticket at the same time.
        await using SqlCommand lockCommand = new("im_AcquireAppLock", connection);

        try
        {
            lockCommand.CommandType = System.Data.CommandType.StoredProcedure;
            lockCommand.Parameters.Add(new SqlParameter("@LockName", lockName) { SqlDbType = SqlDbType.NVarChar });
            // Output parameter: its Value is filled in only after the command has executed.
            SqlParameter lockAcquiredParam = new SqlParameter("@LockAcquired", System.Data.SqlDbType.Bit) { Direction = System.Data.ParameterDirection.Output };
            lockCommand.Parameters.Add(lockAcquiredParam);
            await lockCommand.ExecuteNonQueryAsync();
            // A NULL output would make this cast throw InvalidCastException, which the catch below
            // does not handle.
            return (bool)lockAcquiredParam.Value;
        }
        catch (SqlException ex)
        {
            // Database errors are logged and reported as not acquired; other exception types
            // propagate to the caller.
            log.Error($"Error occured while acquiring lock {lockName}: {ex.Message}");
        }

        return false;
    }

    /// <summary>
    /// Returns the list of Activies from the database.
    /// </summary>
    /// <param name="reader">Reader returns from the stored procedure.</param>
    /// <returns></returns>
    private IEnumerable<ActivityEntity> ReadFromReader(IDataReader reader)
    {
        List<string> activities = new();
        while (reader.Read())
        {
            if (!reader.IsDBNull(0))
            {
                // A long JSON text comes back cut into several rows at any character, so each
                // row is kept exactly as read.
                activities.Add(reader.GetString(0));
            }
        }

        // The rows are joined with no separator back into one JSON text. Only its outermost
        // brackets are removed and a single pair put back, so an array and a lone object both
        // read as a list. If no row has content, the text is "[]" and the result is an empty list.
        string json = string.Join("", activities).Trim().TrimStart('[').TrimEnd(']');
        List<ActivityEntity> result = JsonConvert.DeserializeObject<List<ActivityEntity>>(@"[" + json + "]");
        foreach (ActivityEntity activityEntity in result)
        {
            // The type name is derived from ActivityTypeId through ActivityTypeIds, replacing any
            // name that came in the JSON.
            activityEntity.ActivityType = ActivityTypeIds.GetActivityTypeName(activityEntity.ActivityTypeId);
        }

        return result;
    }

    /// <summary>
    /// Static, so one logger is shared by all instances; static initializers run before the class
    /// is first used, so its place at the end does not matter.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TicketActivityProvider));
}
