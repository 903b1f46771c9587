/*
 * Exception that builds an ExceptionMessage with ErrorCode.Generic from its message text, exposed
 * and replaceable through InternalMessage.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

using System;

public class UnifiedMessageException : Exception
{
    public UnifiedMessageException(string message)
        : base(message)
    {
        this.InternalMessage = new ExceptionMessage(message, ErrorCode.Generic);
    }

    public ExceptionMessage InternalMessage { get; set; }
}
