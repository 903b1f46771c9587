/*
 * Reports a call's new status, with an optional room id beside the inherited call id.
 */
using System;

using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallStatusChanged : CallMessage
    {
        public CallStatus CallStatus { get; set; }
        public Guid? RoomId { get; set; }
    }
}
