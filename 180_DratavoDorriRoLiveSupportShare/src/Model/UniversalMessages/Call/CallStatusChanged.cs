/*
 * Announces a new status for the call named by CallId, with an optional room id.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallStatusChanged : CallMessage
{
    public CallStatus CallStatus { get; set; }
    public Guid? RoomId { get; set; }
}
