/*
 * Plain data contracts for the call API: a response describing a call's id, status, participants
 * and start time, and request bodies for changing a call's status, inviting participants by id and
 * creating a call in a room. Each is excluded from code coverage and carries no logic.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common.Contracts.Call
{
    [ExcludeFromCodeCoverage]
    public class CallContextResponse
    {
        public Guid Id { get; set; }
        
        public CallStatus CallStatus { get; set; }
        
        public IEnumerable<CallParticipant> Participants { get; set; }

        public long StartTime { get; set; }

        private long Duration { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class CallParticipant
    {
        public Guid Id { get; set; }
        
        public string UserName { get; set; }
        
        public string FirstName { get; set; }
        
        public string LastName { get; set; }
        
        /// <summary>
        /// A participant's status is free text, unlike the call's typed CallStatus.
        /// </summary>
        public string Status { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class CallContextUpdateRequest
    {
        public CallStatus Status { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class ParticipantsInviteRequest
    {
        public IEnumerable<Guid> Participants { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class CreateCallRequest
    {
        public Guid RoomId { get; set; }
        
        public string Type { get; set; }

        public string InvitationMessage { get; set; }
    }
}
