/*
 * Call-id error payload that keeps the base defaults of empty details and Generic code.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;

using System;

public class CallExpiryExceptionMessage : ExceptionMessage
{
    public Guid CallId { get; set; }
}
