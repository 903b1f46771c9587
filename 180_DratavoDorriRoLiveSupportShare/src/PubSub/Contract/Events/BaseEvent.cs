/*
 * Defines the root type every pub/sub event derives from. It implements MediatR's INotification,
 * so any event can be published to in-process handlers. The JsonDerivedType list lets
 * System.Text.Json write and read a type discriminator when an event is serialized through the
 * BaseEvent type, so the receiving side can rebuild the concrete subclass. A new event type has to
 * be added to this list before it can travel through the BaseEvent contract, because
 * System.Text.Json rejects unlisted derived types at runtime.
 */
using System.Text.Json.Serialization;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;

/// <summary>
/// Base of Event. All events are derived from this class
/// </summary>
[JsonDerivedType(typeof(Profiles.ProfileCreatedEvent), "ProfileCreatedEvent")]
[JsonDerivedType(typeof(Profiles.ProfileDeletedEvent), "ProfileDeletedEvent")]
[JsonDerivedType(typeof(Profiles.ProfileUpdatedEvent), "ProfileUpdatedEvent")]
[JsonDerivedType(typeof(RoomCreatedEvent), "RoomCreatedEvent")]
[JsonDerivedType(typeof(RoomParticipantAddedEvent), "RoomParticipantAddedEvent")]
[JsonDerivedType(typeof(RoomParticipantJoinedEvent), "RoomParticipantJoinedEvent")]
[JsonDerivedType(typeof(RoomParticipantsRemovedEvent), "RoomParticipantsRemovedEvent")]
[JsonDerivedType(typeof(RoomRemovedEvent), "RoomRemovedEvent")]
[JsonDerivedType(typeof(RoomSupportChannelChangedEvent), "RoomSupportChannelChangedEvent")]
[JsonDerivedType(typeof(UserCallStatusEvent), "UserCallStatusEvent")]
[JsonDerivedType(typeof(UserOnlineStatusEvent), "UserOnlineStatusEvent")]
[JsonDerivedType(typeof(ParticipantJoinedEvent), "ParticipantJoinedEvent")]
[JsonDerivedType(typeof(RouteAddedEvent), "RouteAddedEvent")]
[JsonDerivedType(typeof(RouteRemovedEvent), "RouteRemovedEvent")]
[JsonDerivedType(typeof(SupportRequestChangedEvent), "SupportRequestChangedEvent")]
[JsonDerivedType(typeof(SupportQueueChangedEvent), "SupportQueueChangedEvent")]
[JsonDerivedType(typeof(ParticipantsRemovedEvent), "ParticipantsRemovedEvent")]
[JsonDerivedType(typeof(ParticipantsRenamedEvent), "ParticipantsRenamedEvent")]
[JsonDerivedType(typeof(UserPreferenceChangedEvent), "UserPreferenceChangedEvent")]
[JsonDerivedType(typeof(ChatConfigurationChangedEvent), "ChatConfigurationChangedEvent")]
[JsonDerivedType(typeof(SessionConfigurationChangedEvent), "SessionConfigurationChangedEvent")]
[JsonDerivedType(typeof(UserPresenceChangedEvent), "UserPresenceChangedEvent")]
[JsonDerivedType(typeof(ChatAttachmentUploadedEvent), "ChatAttachmentUploadedEvent")]
[JsonDerivedType(typeof(CallParticipantJoinedEvent), "CallParticipantJoinedEvent")]
public class BaseEvent:INotification
{
    // Nullable, so null, true and false are three distinct states for handlers to check; the value
    // is serialized along with the rest of the event.
    public bool? IsRemoteEvent { get; set; }
}
