/*
 * Reports leaving a call, identified by both its room id and its call id.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallExitMessage : MellerexMessage
{
    public Guid RoomId { get; set; }
    public Guid CallId { get; set; }
}
