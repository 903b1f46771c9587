/*
 * Enumerates failure reasons; None comes first, so it is the default value zero.
 */
namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model.Room;

public enum FailureReason
{
    None,
    ImproperMessage,
    WrongRoomId,
    RequestTimeout,
    RequestCancelled
}
