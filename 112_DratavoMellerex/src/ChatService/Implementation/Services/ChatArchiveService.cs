/*
 * Serves archived chat rooms: it lists a user's rooms with their participants and latest message,
 * fetches one room and/or its messages, and streams a room transcript as a zip archive. Message
 * text is decrypted through the injected encryptor whenever it is mapped or written. The export
 * writes a header, the participant list and the messages into one text entry, collecting file
 * attachments during the message pass. Once that entry is closed, it appends the attachment files
 * found under the configured upload folder as further entries.
 */
using System.IO.Compression;
using System.Text;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Properties;
using Dratavo.Mellerex.MellerexEncryption;
using Dratavo.Mellerex.SignalingService.Common.Model;

namespace Dratavo.Mellerex.ChatService.Implementation.Services;

public class ChatArchiveService : IChatArchiveService
{
    private readonly IChatArchiveDataProvider _chatArchiveDataProvider;
    private readonly IChatEncryptor _chatEncryptor;
    /// <summary>
    /// Upload folder with environment variables expanded once at construction; attachment files are
    /// looked up in it by their hash.
    /// </summary>
    private readonly string _attachmentsPath;

    public ChatArchiveService(
        IChatArchiveDataProvider chatArchiveDataProvider,
        IChatEncryptor chatEncryptor,
        IOptions<AttachmentsConfiguration> attachmentsConfiguration)
    {
        _chatArchiveDataProvider = chatArchiveDataProvider;
        _chatEncryptor = chatEncryptor;
        // Rejects both a null options wrapper and a null Value before UploadFolder is read.
        ArgumentNullException.ThrowIfNull(attachmentsConfiguration?.Value, nameof(attachmentsConfiguration));
        _attachmentsPath = Environment.ExpandEnvironmentVariables(attachmentsConfiguration.Value.UploadFolder);
    }

    public async Task<IEnumerable<ChatArchiveRoom>> GetAllRooms(Guid userId, int? skip, int? take)
    {
        var sessions = await _chatArchiveDataProvider.GetAllAsync(userId, skip, take, CancellationToken.None);
        // Each room costs one extra provider call for its participants and last message.
        foreach (var session in sessions)
        {
            var (currentParticipants, lastMessage) = await _chatArchiveDataProvider
                .GetRoomParticipantsAndLastMessageAsync(session.RoomId, CancellationToken.None);

            // Overwrites Participants and DisplayMessage on the returned session objects in place;
            // a room with no last message gets a null DisplayMessage through Map.
            session.Participants = currentParticipants.Select(p => p.ParticipantId).ToList();
            session.DisplayMessage = Map(lastMessage);
        }

        return sessions;
    }

    public async Task<ChatArchiveGetResponse?> GetRoom(Guid userId, Guid roomId, bool getRoomDetails, bool getChatMessages)
    {
        var (room, messages) = await _chatArchiveDataProvider
            .GetRoomAndMessagesAsync(userId, roomId, getRoomDetails, getChatMessages, CancellationToken.None);
        // The result is null only when neither part came back, so asking for messages alone still
        // yields a response with a null Room. The Select is deferred, so messages are decrypted
        // only when ChatMessages is enumerated.
        return (room is not null || messages is not null)
            ? new ChatArchiveGetResponse
            {
                RoomId = roomId,
                Room = room,
                ChatMessages = messages?.Select(Map)
            }
            : null;
    }

    public async Task<RoomArchiveDataExtended?> GetRoomDataExtended(Guid externalUserId, Guid roomId)
    {
        return await _chatArchiveDataProvider.GetRoomExtendedAsync(externalUserId, roomId, CancellationToken.None);
    }

    public async Task StreamSessionArchive(RoomArchiveDataExtended roomData, string transcriptFileName, Stream responseStream)
    {
        ArgumentNullException.ThrowIfNull(roomData);
        ArgumentException.ThrowIfNullOrEmpty(transcriptFileName);
        ArgumentNullException.ThrowIfNull(responseStream);

        var participantsById = new Dictionary<Guid, string>();
        // leaveOpen keeps the response stream usable after the archive is disposed. In Create mode
        // only one entry may be open at a time, which is why the writer and entry stream are
        // closed before the attachment entries are added.
        using var zipArchive = new ZipArchive(responseStream, ZipArchiveMode.Create, true);
        using var zipStream = zipArchive.CreateEntry(transcriptFileName, CompressionLevel.SmallestSize).Open();
        // Passing true makes the entry start with a UTF-8 byte order mark.
        using var zipWriter = new StreamWriter(zipStream, new UTF8Encoding(true));

        await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_RoomId, roomData.Room.Id));
        // Only support-request rooms print the request id and queue name.
        if (roomData.Room.RoomType == (int)RoomType.SrRoomType)
        {
            await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SupportRequestId, roomData.SrPubId));
            await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SupportRequestQueue, roomData.SrQueueName));
        }

        await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SessionStartTime, roomData.Room.CreationTime));
        await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SessionEndTime, roomData.Room.DeletionTime));
        await zipWriter.WriteLineAsync(Resources.ChatTranscript_Participants);
        foreach (var participant in roomData.ParticipantsAll)
        {
            // Add throws on a duplicate ParticipantId, which aborts the export.
            participantsById.Add(participant.ParticipantId, participant.DisplayName);
            await zipWriter.WriteLineAsync(participant.DisplayName ?? "");
        }

        await zipWriter.WriteLineAsync();
        await zipWriter.WriteLineAsync(Resources.ChatTranscript_Messages);
        var attachments = new List<(string name, string filepath)>();
        // The provider calls the callback once per message, and each call writes one line and may
        // queue an attachment.
        await _chatArchiveDataProvider.GetMessagesAsync(medataData => WriteTranscriptMessage(zipWriter, medataData, participantsById, attachments), roomData.Room.Id, CancellationToken.None);
        zipWriter.Close();
        zipStream.Close();

        // Files missing on disk are skipped silently, although their transcript line has already
        // been written.
        foreach (var (nameInArchive, fileName) in attachments)
        {
            var attachmentPath = Path.Combine(_attachmentsPath, fileName);
            if (File.Exists(attachmentPath))
            {
                _ = zipArchive.CreateEntryFromFile(attachmentPath, nameInArchive);
            }
        }
    }

    /// <summary>
    /// Null input yields null; PayloadType is cast straight from the stored integer.
    /// </summary>
    private ChatMessage? Map(ChatMessageDataWithAttachment? message)
        => message is not null
            ? new ChatMessage
            {
                Type = GroupType.Room,
                MessageId = message.Id,
                Src = message.SenderId,
                RoomId = message.RoomId,
                PayloadType = (PayloadType)message.PayloadType,
                Content = _chatEncryptor.Decrypt(message.Text),
                Timestamp = message.SendTime,
                FileName = message.FileName,
                FileSize = message.FileSize,
                FileHash = message.FileHash,
            }
            : null;

    private async Task WriteTranscriptMessage(
        StreamWriter writer,
        ChatMessageDataWithAttachment data,
        Dictionary<Guid, string> participants,
        List<(string name, string filepath)> attachments)
    {
        // Senders absent from the participant list are shown under the anonymous label.
        var sender = participants.GetValueOrDefault(data.SenderId, Resources.ChatTranscript_Anonymous);
        // SendTime is Unix milliseconds in UTC, for example 90000 gives 00:01:30 on the epoch day.
        // The bracketed value uses the current culture's default format.
        var sendTime = DateTimeOffset.FromUnixTimeMilliseconds(data.SendTime).ToUniversalTime().DateTime;
        // Payload types other than Text and File produce no line.
        switch ((PayloadType)data.PayloadType)
        {
            case PayloadType.Text:
                await writer.WriteLineAsync($"[{sendTime}] {sender}: {_chatEncryptor.Decrypt(data.Text)}");
                break;
            case PayloadType.File:
                await writer.WriteLineAsync($"[{sendTime}] {sender}: {Resources.ChatTranscript_Attachment}: {data.FileName}, {data.FileSize} B, {data.FileHash}");
                // File messages with a null size are listed in the transcript but not added to the
                // archive.
                if (data.FileSize != null)
                {
                    // The result looks like "...-00-01-30 [sender] report.pdf": UTC time to the
                    // second, then the sender, then the original file name.
                    var relativeName = $"{sendTime:yyyy-MM-dd-HH-mm-ss} [{sender}] {data.FileName}";
                    // FileHash serves as the stored file's name inside the upload folder.
                    attachments.Add((relativeName, data.FileHash!));
                }

                break;
        }
    }
}
