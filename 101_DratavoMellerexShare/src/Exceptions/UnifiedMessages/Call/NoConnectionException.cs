/*
 * Error payload carrying a room id; code and details keep the base defaults, Generic and empty.
 */
using System;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call
{
    public class NoConnectionException : ExceptionMessage
    {
        public Guid RoomId { get; set; }
    }
}
