/*
 * Error payload naming an expired call by id; details and code keep the base defaults.
 */
using System;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call
{
    public class CallExpiryExceptionMessage : ExceptionMessage
    {
        public Guid CallId { get; set; }
    }
}
