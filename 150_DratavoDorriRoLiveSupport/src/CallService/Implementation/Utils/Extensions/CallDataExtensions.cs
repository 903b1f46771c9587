/*
 * Converts call-service models to and from database row types for calls, call participants and
 * participant media state, with one extension method per direction. On calls and participants the
 * status is a nullable integer in the row and an enum or a set of flags on the model. Media state
 * is stored as a JSON string and parsed back into an object. Some fields exist on only one side,
 * so the conversion drops them or leaves them at their default.
 */
using System;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using EntityCallStatus = Dratavo.DorriRo.LiveSupport.Share.Model.Entities.CallStatus;
using EntityCallType = Dratavo.DorriRo.LiveSupport.Share.Model.Entities.CallType;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Utils.Extensions;

public static class CallDataExtensions
{
        public static CallContextModel ToModel(this CallData callData)
        {
            // Status must not be null here, because reading Value of an empty Status throws.
            // CallType is fixed to Human whatever the row holds, and OwnerId is not carried over.
            return new CallContextModel
                   {
                       CallId = callData.Id,
                       CallStatus = (EntityCallStatus)callData.Status!.Value,
                       CallType = EntityCallType.Human,
                       StartTime = callData.StartTime,
                       EndTime = callData.EndTime,
                       RoomId = callData.RoomId,
                       EstablishedTime = callData.EstablishedTime
                   };
        }


        public static CallData ToData(this CallContextModel callContext)
        {
            // OwnerId is not set and CallType is not stored, so a round trip back through ToModel
            // always comes back as Human.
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
            // A null Status leaves both IsClientRecording and OnHold false; otherwise each of them
            // reads its own flag bit.
            var callParticipantStatus = (CallParticipantStatus?)callParticipantData.Status;

            // JoinTime is treated as UTC whatever its Kind and turned into Unix milliseconds, so a
            // stored 1970-01-01 00:00:01 becomes 1000.
            return new CallParticipant
                   {
                       ConnectionId = callParticipantData.ConnectionId,
                       EndPoint = new MessageEndPoint(callParticipantData.Server, callParticipantData.ParticipantId, callParticipantData.ConnectionId),
                       IsClientRecording = callParticipantStatus.HasValue
                                           && callParticipantStatus.Value.HasFlag(CallParticipantStatus.ClientRecording),
                       OnHold = callParticipantStatus.HasValue
                                && callParticipantStatus.Value.HasFlag(CallParticipantStatus.OnHold),
                       JoinTime = new DateTimeOffset(DateTime.SpecifyKind(callParticipantData.JoinTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds()
                   };
        }

        public static CallParticipantData ToData(this CallParticipant callParticipant, Guid callId)
        {
            // JoinTime is left unset and the endpoint is not stored; only the participant's status
            // flags are kept, as an integer.
            return new CallParticipantData
                   {
                       CallId = callId,
                       ConnectionId = callParticipant.ConnectionId,
                       Status = (int)callParticipant.ToCallParticipantStatus()
                   };
        }

        public static CallParticipantMediaStateModel ToModel(this CallParticipantMediaStateData callParticipantMediaStateData)
        {
            // JsonHelper parses the MediaState text back into an object; this is the inverse of
            // the ToData below.
            return new CallParticipantMediaStateModel
                   {
                       CallId = callParticipantMediaStateData.CallId,
                       ConnectionId = callParticipantMediaStateData.ConnectionId,
                       MediaState = JsonHelper.Deserialize<CallParticipantMediaState>(callParticipantMediaStateData.MediaState)
                   };
        }

        public static CallParticipantMediaStateData ToData(this CallParticipantMediaStateModel callParticipantMediaStateData)
        {
            return new CallParticipantMediaStateData
                   {
                       CallId = callParticipantMediaStateData.CallId,
                       ConnectionId = callParticipantMediaStateData.ConnectionId,
                       MediaState = JsonHelper.Serialize(callParticipantMediaStateData.MediaState)
                   };
        }
}
