/*
 * Session error whose message also becomes the details of the wrapped payload, with the Generic
 * code.
 */
namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages
{
    public class NotValidSessionException : UnifiedMessageException
    {
        public NotValidSessionException(string message) : base(message)
        {
        }
    }
}
