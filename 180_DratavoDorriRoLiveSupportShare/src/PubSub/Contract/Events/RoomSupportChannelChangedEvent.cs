namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events
{
    /// <summary>
    /// Event that will be published when room's MQTT channel changed to support channel and vice versa
    /// </summary>
    public class RoomSupportChannelChangedEvent : BaseEvent
    {
        /// <summary>
        /// Room ids that the participant presides
        /// </summary>
        public List<Guid> RoomIds { get; set; }
        
        /// <summary>
        /// Support channel that the room/participant requested to join
        /// 1 : Move To Support Channel
        /// 2 : Move To Normal Channel
        /// </summary>
        public int SupportChannel { get; set; }
    }
}
