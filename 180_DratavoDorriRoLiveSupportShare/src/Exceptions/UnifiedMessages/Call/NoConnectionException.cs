/*
 * Error payload carrying a room id, with Generic code and empty details.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;

using System;

public class NoConnectionException : ExceptionMessage
{
    public Guid RoomId { get; set; }
}
