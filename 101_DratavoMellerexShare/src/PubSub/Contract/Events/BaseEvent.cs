/*
 * Base type for every event that is published through MediatR and sent between servers as JSON.
 * Each concrete event is registered below so that one BaseEvent contract can carry any of them,
 * and the nullable flag lets a receiver tell a relayed event apart.
 */
using System.Text.Json.Serialization;
using MediatR;
using Dratavo.Mellerex.Share.PubSub.Contract.Events.Profiles;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

// With these registrations, System.Text.Json writes the class name given here as a type
// discriminator when serializing against BaseEvent, and on reading uses it to rebuild the right
// subtype. The name comes from nameof, so renaming an event class changes its wire name, and
// sender and receiver need the same list. An event type must be listed here before it can be
// serialized as BaseEvent.
[JsonDerivedType(typeof(ProfileCreatedEvent), nameof(ProfileCreatedEvent))]
[JsonDerivedType(typeof(ProfileDeletedEvent), nameof(ProfileDeletedEvent))]
[JsonDerivedType(typeof(ProfileUpdatedEvent), nameof(ProfileUpdatedEvent))]
[JsonDerivedType(typeof(RoomCreatedEvent), nameof(RoomCreatedEvent))]
[JsonDerivedType(typeof(RoomParticipantAddedEvent), nameof(RoomParticipantAddedEvent))]
[JsonDerivedType(typeof(RoomParticipantJoinedEvent), nameof(RoomParticipantJoinedEvent))]
[JsonDerivedType(typeof(RoomParticipantsRemovedEvent), nameof(RoomParticipantsRemovedEvent))]
[JsonDerivedType(typeof(RoomRemovedEvent), nameof(RoomRemovedEvent))]
[JsonDerivedType(typeof(RoomSupportChannelChangedEvent), nameof(RoomSupportChannelChangedEvent))]
[JsonDerivedType(typeof(UserCallStatusEvent), nameof(UserCallStatusEvent))]
[JsonDerivedType(typeof(UserOnlineStatusEvent), nameof(UserOnlineStatusEvent))]
[JsonDerivedType(typeof(ParticipantJoinedEvent), nameof(ParticipantJoinedEvent))]
[JsonDerivedType(typeof(RouteAddedEvent), nameof(RouteAddedEvent))]
[JsonDerivedType(typeof(RouteRemovedEvent), nameof(RouteRemovedEvent))]
[JsonDerivedType(typeof(SupportRequestChangedEvent), nameof(SupportRequestChangedEvent))]
[JsonDerivedType(typeof(SupportQueueChangedEvent), nameof(SupportQueueChangedEvent))]
[JsonDerivedType(typeof(ParticipantsRemovedEvent), nameof(ParticipantsRemovedEvent))]
[JsonDerivedType(typeof(ParticipantsRenamedEvent), nameof(ParticipantsRenamedEvent))]
[JsonDerivedType(typeof(UserPreferenceChangedEvent), nameof(UserPreferenceChangedEvent))]
[JsonDerivedType(typeof(ChatConfigurationChangedEvent), nameof(ChatConfigurationChangedEvent))]
[JsonDerivedType(typeof(UserPresenceChangedEvent), nameof(UserPresenceChangedEvent))]
[JsonDerivedType(typeof(ChatAttachmentUploadedEvent), nameof(ChatAttachmentUploadedEvent))]
[JsonDerivedType(typeof(CallParticipantJoinedEvent), nameof(CallParticipantJoinedEvent))]
public class BaseEvent : INotification
{
    /// <summary>
    ///     Gets or sets a value representing whether the event is received from another Mellerex server.
    ///     Should set to null if the publisher do not set it.
    /// </summary>
    public bool? IsRemoteEvent { get; set; }
}
