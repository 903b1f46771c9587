using MediatR;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

/// <summary>
/// Request to get a support request that belongs to a room
/// </summary>
public class GetSupportRequestByRoomIdRequest: IRequest<SupportRequest>
{
    /// <summary>
    /// Room id
    /// </summary>
    public Guid RoomId { get; set; }
}
