/*
 * Asks to create a call of a required, enum-checked type, optionally inside an existing room given
 * by RoomId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallCreateRequestMessage : MellerexMessage
{
    [Required]
    [EnumDataType(typeof(CallType))]
    public CallType CallType { get; set; }

    public Guid? RoomId { get; set; }
}
