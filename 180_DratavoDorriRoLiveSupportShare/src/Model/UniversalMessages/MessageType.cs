/*
 * Message kinds. Respond is an alias with the same value as Response, 1.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages
{
    public enum MessageType
    {
        Request,
        Response,
        Event,
        CancelRequest,
        Respond = Response
    }
}
