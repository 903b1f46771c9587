/*
 * Thrown exception, not a payload; its InternalMessage carries Generic code.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

public class NotValidSessionException : UnifiedMessageException
{
    public NotValidSessionException(string message)
        : base(message)
    {
    }
}
