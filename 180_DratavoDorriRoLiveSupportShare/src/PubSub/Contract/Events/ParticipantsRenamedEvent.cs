using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Event that triggers when participants are renamed
/// </summary>
public class ParticipantsRenamedEvent: BaseEvent
{
    /// <summary>
    /// List of participants
    /// </summary>
    public IEnumerable<CommonUserEntity> Participants { get; set; }
}
