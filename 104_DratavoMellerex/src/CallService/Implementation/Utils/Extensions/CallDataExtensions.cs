/*
 * Converts calls, participants and participant media state between database row types and the call
 * service's model types. Each model type has a ToModel or ToData pair. Status integers are cast to
 * and from enums. Media state is stored as JSON text.
 */
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Utils.Json;
using System;

namespace Dratavo.Mellerex.CallService.Implementation.Utils.Extensions
{
    public static class CallDataExtensions
    {
        public static CallContextModel ToModel(this CallData callData)
        {
            // A null Status throws InvalidOperationException at the enum cast, because the
            // null-forgiving operator does not stop a null int? from being unboxed. CallType is
            // always ScreenSharing, since the row has no call type column.
            return new CallContextModel
            {
                CallId = callData.Id,
                CallStatus = (Share.Model.Entities.CallStatus)callData.Status!,
                CallType = Share.Model.Entities.CallType.ScreenSharing,
                StartTime = callData.StartTime,
                EndTime = callData.EndTime,
                RoomId = callData.RoomId,
                EstablishedTime = callData.EstablishedTime
            };
        }

        public static CallData ToData(this CallContextModel callContext)
        {
            // OwnerId is not set here. The status is stored as the enum's underlying integer,
            // which ToModel casts back.
            return new CallData 
            {
                Id = callContext.CallId,
                RoomId = callContext.RoomId,
                StartTime = callContext.StartTime,
                EndTime = callContext.EndTime,
                Status = (int)callContext.CallStatus,
                EstablishedTime = callContext.EstablishedTime
            };
        }
        
        public static CallParticipant ToModel(this CallParticipantDataExt callParticipantData)
        {
            // Status holds flag bits. A NULL column gives a null status, so both IsClientRecording
            // and OnHold come out false.
            var status = (CallParticipantStatus?)callParticipantData.Status;

            // The stored JoinTime is treated as UTC whatever its Kind and converted to Unix
            // milliseconds. For example, 1970-01-01 00:00:01 becomes 1000.
            return new CallParticipant
            {
                ConnectionId = callParticipantData.ConnectionId,
                EndPoint = new MessageEndPoint(
                    callParticipantData.Server,
                    callParticipantData.ParticipantId,
                    callParticipantData.ConnectionId),
                IsClientRecording = status.HasValue && status.Value.HasFlag(CallParticipantStatus.ClientRecording),
                OnHold= status.HasValue && status.Value.HasFlag(CallParticipantStatus.OnHold),
                JoinTime = new DateTimeOffset(DateTime.SpecifyKind(callParticipantData.JoinTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds()
            };
        }

        public static CallParticipantData ToData(this CallParticipant callParticipant, Guid callId)
        {
            // JoinTime is left unset, so it keeps the default DateTime.
            return new CallParticipantData
            {
                CallId = callId,
                ConnectionId = callParticipant.ConnectionId,
                Status = (int)callParticipant.ToCallParticipantStatus()!
            };
        }

        /// <summary>
        /// Deserializes the JSON text in MediaState back into the WebRtc media state type. This
        /// pairs with the ToData below.
        /// </summary>
        public static CallParticipantMediaStateModel ToModel(this CallParticipantMediaStateData callParticipantMediaStateData)
        {
            return new CallParticipantMediaStateModel
            {
                CallId = callParticipantMediaStateData.CallId,
                ConnectionId = callParticipantMediaStateData.ConnectionId,
                MediaState = JsonHelper.Deserialize<Share.Model.WebRtc.CallParticipantMediaState>(callParticipantMediaStateData.MediaState),
            };
        }

        /// <summary>
        /// Serializes the media state to JSON text for the MediaState column, the reverse of the
        /// ToModel above.
        /// </summary>
        public static CallParticipantMediaStateData ToData(this CallParticipantMediaStateModel callParticipantMediaStateData)
        {
            return new CallParticipantMediaStateData
            {
                CallId = callParticipantMediaStateData.CallId,
                ConnectionId = callParticipantMediaStateData.ConnectionId,
                MediaState = JsonHelper.Serialize(callParticipantMediaStateData.MediaState),
            };
        }
    }
}
