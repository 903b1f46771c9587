/*
 * Reads archived chat rooms and messages from a data provider, turns stored rows into chat message
 * models by decrypting their text, stores room events as encrypted JSON, and streams a session
 * archive as a zip. StreamSessionArchive builds the zip on the caller's stream. When the chat log
 * is requested, it first writes the transcript entry from messages the provider hands over one at
 * a time through a callback. While doing so it collects a (file name, hash) pair for each
 * attachment message, and the attachment files are then copied from the storage folder by hash.
 * When the transcript is skipped, the same pairs come from a separate attachment query, with file
 * names built the same way. Decryption and event wording are shared by the listing methods and the
 * transcript writer.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Encryption;
using Dratavo.DorriRo.LiveSupport.Share.Properties;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services
{
    /// <summary>
    /// Resolves the attachment storage root once, in the constructor, and reuses it for every
    /// archive that copies attachment files.
    /// </summary>
    public class ChatArchiveService : IChatArchiveService
    {
        private readonly ILogger<ChatArchiveService> _logger;
        private readonly IChatArchiveDataProvider _chatArchiveDataProvider;
        private readonly IChatEncryptor _chatEncryptor;
        private readonly IDirectoryAccessorService _directoryAccessorService;
        /// <summary>
        /// Folder holding attachment files, each stored under its hash as the file name;
        /// environment variable references in the configured value are already expanded.
        /// </summary>
        private readonly string _chatStorageFolder;

        public ChatArchiveService(
            ILogger<ChatArchiveService> logger,
            IChatArchiveDataProvider chatArchiveDataProvider,
            IChatEncryptor chatEncryptor,
            IDirectoryAccessorService directoryAccessorService)
        {
            #region Assign Services to variables
            _logger = logger;
            _chatArchiveDataProvider = chatArchiveDataProvider;
            _chatEncryptor = chatEncryptor;
            _directoryAccessorService = directoryAccessorService;
            #endregion

            // Checked before the config lookup below, because that lookup dereferences the
            // accessor; logger, provider and encryptor are assigned without any null check.
            ArgumentNullException.ThrowIfNull(directoryAccessorService, nameof(directoryAccessorService));

            //Argument Validations for variables
            var chatStorageFolder = directoryAccessorService.GetAttachmentServiceConfig().ChatStorageFolder;
            // Only null is rejected; an empty configured folder passes and resolves attachment
            // paths against the bare hash.
            ArgumentNullException.ThrowIfNull(chatStorageFolder, nameof(chatStorageFolder));

            //Expanded using environment variables value for the chat storage folder
            _chatStorageFolder = Environment.ExpandEnvironmentVariables(chatStorageFolder);
        }

        /// <summary>
        /// Makes one extra provider call per returned session to fill in its participants and last
        /// message, and fills them into the same session objects that it returns.
        /// </summary>
        public async Task<IEnumerable<ChatArchiveRoom>> GetAllRooms(Guid userId, int? skip, int? take)
        {
            var sessions = await _chatArchiveDataProvider.GetAllAsync(userId, skip, take, CancellationToken.None);

            foreach (var session in sessions)
            {
                var participantAndLastMessage =
                    await _chatArchiveDataProvider.GetRoomParticipantsAndLastMessageAsync(session.RoomId,
                        CancellationToken.None);
                var participants = participantAndLastMessage.Item1;
                var lastMessage = participantAndLastMessage.Item2;

                // Only participant ids are kept; display names from the provider row are dropped
                // here.
                session.Participants = participants.Select(p => p.ParticipantId).ToList();
                // DisplayMessage ends up null when the room has no last message, its payload type
                // is unknown, or decryption or conversion fails.
                session.DisplayMessage = DecryptMessageToChatMessage(lastMessage);
            }

            return sessions;
        }

        /// <summary>
        /// Returns null only when the provider yields neither a room nor a message set; either part
        /// may still be null on its own in the response.
        /// </summary>
        public async Task<ChatArchiveGetResponse?> GetRoom(
            Guid userId,
            Guid roomId,
            bool getRoomDetails = true,
            bool getChatMessages = true)
        {
            var result = await _chatArchiveDataProvider.GetRoomAndMessagesAsync(userId, roomId, getRoomDetails, getChatMessages, CancellationToken.None);

            var room = result.Item1;
            var messagesQuery = result.Item2;

            return room == null && messagesQuery == null
                ? null
                : new ChatArchiveGetResponse
                {
                    RoomId = roomId,
                    Room = room,
                    ChatMessages = messagesQuery?.Select(DecryptMessageToChatMessage)
                };
        }

        public async Task<RoomArchiveDataExtended?> GetRoomDataExtended(Guid externalUserId, Guid roomId)
        {
            return await _chatArchiveDataProvider.GetRoomExtendedAsync(externalUserId, roomId, CancellationToken.None);
        }



        /// <summary>
        /// The zip is disposed at the end of this method, which writes its central directory;
        /// leaveOpen keeps the caller's stream usable afterwards.
        /// </summary>
        public async Task StreamSessionArchive(RoomArchiveDataExtended roomData, string transcriptFileName, bool getChatLog, bool getAttachments, Stream responseStream)
        {
            ArgumentNullException.ThrowIfNull(roomData, nameof(roomData));
            ArgumentException.ThrowIfNullOrEmpty(transcriptFileName, nameof(transcriptFileName));
            ArgumentNullException.ThrowIfNull(responseStream, nameof(responseStream));


            using var zipArchive = new ZipArchive(responseStream, ZipArchiveMode.Create, leaveOpen: true);
            // The list is created only when both parts are requested, so the transcript pass can
            // fill it as a side effect; otherwise it stays null and the transcript writer collects
            // nothing.
            var attachments = getAttachments && getChatLog ? new List<(string transcriptFileName, string hash)>() : null;
            //writing transcript file first cause we need the attachment information when writing it so we can have a "ton" of messages 
            if (getChatLog)
                await WriteTranscriptIfNeededAsync(roomData, transcriptFileName, zipArchive, attachments);

            if (getAttachments)
            {
                // Reached with null when the chat log was not requested, so attachment names come
                // from a dedicated query instead of the transcript pass.
                attachments ??= await GetAttachmentsFromDatabaseAsync(roomData); //fallback if the above section is skipped
                WriteAttachmentsIfNeeded(zipArchive, attachments);
            }
        }

        /// <summary>
        /// Persists an event as a message row whose Text is the encrypted JSON of the event fields,
        /// which is the form the Event branch of DecryptMessageToChatMessage reads back.
        /// </summary>
        public async Task AddEventChatMessage(EventChatMessage message)
        {
            var eventPayload = new RoomEventPayload
            {
                EventType = message.EventType,
                TargetId = message.TargetId,
                Duration = message.Duration,
                ResourceId = message.ResourceId
            };
            var messageData = new ChatMessageData
            {
                Id = message.MessageId,
                RoomId = message.RoomId,
                SenderId = message.Src,
                PayloadType = (int)PayloadType.Event,
                Text = _chatEncryptor.Encrypt(JsonHelper.Serialize(eventPayload)),
                SendTime = message.Timestamp
            };
            // Insert failures are only logged, so the caller cannot tell whether the event was
            // stored.
            try
            {
                await _chatArchiveDataProvider.InsertAsync(messageData, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error inserting chat event message into Database");
            }
        }

        /// <summary>
        /// Builds the model type matching PayloadType and then copies the id, room, sender and time
        /// shared by all types; unknown payload types and any exception during conversion both
        /// yield null.
        /// </summary>
        private ChatMessage? DecryptMessageToChatMessage(ChatMessageDataWithAttachment? messageData)
        {
            if (messageData == null) return null;

            try
            {
                ChatMessage chatMessage;
                switch ((PayloadType)messageData.PayloadType)
                {
                    case PayloadType.Text:
                        chatMessage = new TextChatMessage
                        {
                            Content = _chatEncryptor.Decrypt(messageData.Text),
                        };
                        break;
                    case PayloadType.Attachment:
                        chatMessage = new AttachmentChatMessage
                        {
                            FileName = messageData.Attachment!.Name,
                            FileSize = messageData.Attachment.Size,
                            FileHash = messageData.Attachment.Hash
                        };
                        break;
                    case PayloadType.Event:
                        // The text holds encrypted JSON of RoomEventPayload, as written by
                        // AddEventChatMessage.
                        var eventPayload = JsonHelper.Deserialize<RoomEventPayload>(_chatEncryptor.Decrypt(messageData.Text!));
                        chatMessage = new EventChatMessage
                        {
                            EventType = eventPayload.EventType,
                            TargetId = eventPayload.TargetId,
                            Duration = eventPayload.Duration,
                            ResourceId = eventPayload.ResourceId,
                        };
                        break;
                    default:
                        return null;
                }

                chatMessage.MessageId = messageData.Id;
                chatMessage.RoomId = messageData.RoomId;
                chatMessage.Src = messageData.SenderId;
                chatMessage.Timestamp = messageData.SendTime;
                return chatMessage;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to convert message data to model: got exception");
                return null;
            }
        }

        /// <summary>
        /// Writes a header, then the participant list, then one line per message into a single zip
        /// entry. Messages arrive through the provider callback, so the whole room history is never
        /// held as one list here. Support request lines are added only when RoomType is 2.
        /// </summary>
        private async Task WriteTranscriptIfNeededAsync(RoomArchiveDataExtended roomData, string roomTranscriptFileName, ZipArchive archive, List<(string transcriptFileName, string hash)>? attachments)
        {
            // Build a lookup for participant names by id
            var participantsById = new Dictionary<Guid, string>();

            // ZipArchive in Create mode allows only one open entry at a time, so this entry must
            // be closed before any attachment entry is created.
            var entry = archive.CreateEntry(roomTranscriptFileName, CompressionLevel.SmallestSize);
            using var entryStream = entry.Open();
            // The encoder writes a UTF-8 byte order mark at the start of the transcript entry.
            using var zipWriter = new StreamWriter(entryStream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));

            await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_RoomId, roomData.Room.Id));
            if (roomData.Room.RoomType == 2)
            {
                await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SupportRequestId, roomData.SrPubId));
                await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SupportRequestQueue, roomData.SrQueueName));
            }

            await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SessionStartTime, roomData.Room.CreationTime));
            await zipWriter.WriteLineAsync(string.Format(Resources.ChatTranscript_SessionEndTime, roomData.Room.DeletionTime));
            await zipWriter.WriteLineAsync(Resources.ChatTranscript_Participants);

            foreach (var participant in roomData.ParticipantsAll)
            {
                // TryAdd keeps the first name seen for a repeated participant id, while every
                // participant row is still printed; a null name prints as an empty line.
                participantsById.TryAdd(participant.ParticipantId, participant.DisplayName);
                await zipWriter.WriteLineAsync(participant.DisplayName ?? "");
            }
            await zipWriter.WriteLineAsync();
            await zipWriter.WriteLineAsync(Resources.ChatTranscript_Messages);

            // The callback runs for each message, appends its transcript line and, for
            // attachments, adds to the shared list when one was passed in.
            await _chatArchiveDataProvider.GetMessagesAsync(async data =>
            {
                await WriteMessageAsync(zipWriter, data, participantsById, attachments, roomData.Room.RoomType == 2);
            }, roomData.Room.Id, CancellationToken.None);

            zipWriter.Close();
            entryStream.Close();
        }

        /// <summary>
        /// Produces the same name and hash pairs as the transcript pass, for the case where no
        /// transcript is written. The name format matches WriteMessageAsync exactly, so zip entry
        /// names are the same whichever path builds them.
        /// </summary>
        private async Task<List<(string transcriptFileName, string hash)>> GetAttachmentsFromDatabaseAsync(RoomArchiveDataExtended roomData)
        {
            var participantsDictionary = new Dictionary<Guid, string>();
            foreach (var participant in roomData.ParticipantsAll)
                participantsDictionary.TryAdd(participant.ParticipantId, participant.DisplayName);

            var messagesQuery = await _chatArchiveDataProvider.GetAttachmentsAsync(roomData.Room.Id, CancellationToken.None);

            var transcriptAttachments = new List<(string transcriptFileName, string hash)>();

            foreach (var cMessageData in messagesQuery)
            {
                var attachment = cMessageData.Attachment;
                // Rows of other payload types and rows without an attachment record add no entry.
                if (cMessageData.PayloadType == (int)PayloadType.Attachment && attachment != null)
                {
                    var senderName = Resources.ChatTranscript_Anonymous;
                    if (cMessageData.SenderId != null)
                    {
                        // A sender id missing from the participant list falls back to the
                        // anonymous label.
                        senderName = participantsDictionary.GetValueOrDefault(cMessageData.SenderId.Value, senderName);
                    }

                    // SendTime is Unix milliseconds in UTC; for example, 61000 ms is 61 seconds
                    // past the epoch, so the time part of the name reads 00-01-01.
                    var sendTime = DateTimeOffset.FromUnixTimeMilliseconds(cMessageData.SendTime).ToUniversalTime().DateTime;
                    var transcriptFileName = $"{sendTime:yyyy-MM-dd-HH-mm-ss} [{senderName}] {attachment.Name}";
                    transcriptAttachments.Add((transcriptFileName, attachment.Hash));
                }
            }


            return transcriptAttachments;
        }


        /// <summary>
        /// Writes one transcript line per message as "[time] sender: ..." using the writer's
        /// default DateTime formatting. Text decryption is not caught in this method, so a
        /// decryption exception leaves through the provider callback.
        /// </summary>
        private async Task WriteMessageAsync(StreamWriter writer, ChatMessageDataWithAttachment data, Dictionary<Guid, string> participants, List<(string transcriptFileName, string hash)>? attachments, bool isSr)
        {
            var senderName = Resources.ChatTranscript_Anonymous;
            if (data.SenderId != null)
            {
                senderName = participants.GetValueOrDefault(data.SenderId.Value, senderName);
            }

            var sendTime = DateTimeOffset.FromUnixTimeMilliseconds(data.SendTime).ToUniversalTime().DateTime;

            switch ((PayloadType)data.PayloadType)
            {
                case PayloadType.Attachment:
                    {

                        var attachment = data.Attachment;
                        // An attachment message without its attachment record writes no line and
                        // adds no entry.
                        if (attachment == null) break;
                        await writer.WriteLineAsync(
                            $"[{sendTime}] {senderName}: {Resources.ChatTranscript_Attachment}: {attachment.Name}, {attachment.Size} B");
                        if (attachments != null)
                        {
                            // Same format as in GetAttachmentsFromDatabaseAsync; this becomes the
                            // entry name inside the zip.
                            var transcriptFileName = $"{sendTime:yyyy-MM-dd-HH-mm-ss} [{senderName}] {attachment.Name}";

                            attachments.Add((transcriptFileName, attachment.Hash));
                        }
                        break;
                    }
                case PayloadType.Text:
                    await writer.WriteLineAsync(
                        $"[{sendTime}] {senderName}: {_chatEncryptor.Decrypt(data.Text)}");      // Text message
                    break;

                // The conversion returns null on failure, and the cast of null plus the property
                // pattern then skips the line; events of type None are skipped too.
                case PayloadType.Event:
                    {
                        // Event/system line
                        if ((EventChatMessage)DecryptMessageToChatMessage(data)! is not { EventType: not InLineSessionEvent.None } e)
                            break;
                        var decrypted = DescribeEvent(e, participants, isSr);

                        await writer.WriteLineAsync($"[{sendTime}]: *{decrypted}*");
                        break;
                    }
            }
        }

        /// <summary>
        /// Copies each collected attachment into the zip under its transcript-style name; hashes
        /// with no file on disk are skipped without an entry.
        /// </summary>
        private void WriteAttachmentsIfNeeded(ZipArchive archive, List<(string transcriptFileName, string hash)>? attachmentData)
        {
            if (attachmentData == null) return;

            // Storage access is held for the whole copy loop and released when the scope ends.
            using (_directoryAccessorService.AccessStorageFolder())
            {
                foreach (var (fileName, hash) in attachmentData)
                {
                    var fsPath = hash; // no need to make paths from hash
                    var path = Path.Combine(_chatStorageFolder, fsPath);
                    // CreateEntryFromFile reads the whole file into a new entry, while the storage
                    // access scope above is still held.
                    if (File.Exists(path))
                        archive.CreateEntryFromFile(path, fileName);
                }

            }
        }
        /// <summary>
        /// Resolves the actor from Src and the target from TargetId, with unknown ids shown as the
        /// anonymous label. A missing TargetId passes null, which string.Format renders as empty.
        /// CallEnded requires Duration, and a null value throws here. Unlisted event types give an
        /// empty description.
        /// </summary>
        private string DescribeEvent(EventChatMessage payload, Dictionary<Guid, string> participants, bool isSr)
        {
            var actor = payload.Src != null
                ? participants.GetValueOrDefault(payload.Src.Value, Resources.ChatTranscript_Anonymous)
                : Resources.ChatTranscript_Anonymous;

            var target = payload.TargetId != null
                ? participants.GetValueOrDefault(payload.TargetId.Value, Resources.ChatTranscript_Anonymous)
                : null;

            return payload.EventType switch
            {
                InLineSessionEvent.ParticipantAdded => string.Format(Resources.Chat_Transcript_Event_Participant_Joined, target),
                InLineSessionEvent.ParticipantRemoved => string.Format(Resources.Chat_Transcript_Event_Participant_Removed, target, actor),
                InLineSessionEvent.ParticipantLeft => string.Format(Resources.Chat_Transcript_Event_Participant_Left, actor),
                InLineSessionEvent.CallStarted => Resources.Chat_Transcript_Event_Call_Started,
                InLineSessionEvent.CallEnded => string.Format(Resources.Chat_Transcript_Event_Call_Ended, FormatDuration(payload.Duration!.Value)),
                InLineSessionEvent.CallMissed => string.Format(Resources.Chat_Transcript_Event_Call_Missed, actor),
                InLineSessionEvent.AssigneeChanged => string.Format((isSr ? Resources.Chat_Transcript_Event_Assignee_Changed : Resources.Chat_Transcript_Event_Admin_Changed),target),
                InLineSessionEvent.RoomTransferred => string.Format(Resources.Chat_Transcript_Event_Room_Transferred, payload.ResourceId, target),
                _ => ""
            };

        }
        /// <summary>
        /// Splits seconds into hours, minutes and seconds, always printing seconds and printing
        /// minutes whenever hours appear. For example, 3725 gives 1 hour, 2 minutes, 5 seconds;
        /// 3600 prints 0 minutes and 0 seconds after the hour; 45 prints only seconds.
        /// </summary>
        private string FormatDuration(long seconds)
        {
            var hours = seconds / 3600;
            var minutes = (seconds % 3600) / 60;
            var secs = seconds % 60;

            var builder = new StringBuilder();

            if (hours > 0)
                builder.Append($"{hours}{Resources.ChatTranscript_Duration_Hours} ");

            if (minutes > 0 || hours > 0)
                builder.Append($"{minutes}{Resources.ChatTranscript_Duration_Minutes} ");

            builder.Append($"{secs}{Resources.ChatTranscript_Duration_Seconds}");

            return builder.ToString();
        }
    }
}
