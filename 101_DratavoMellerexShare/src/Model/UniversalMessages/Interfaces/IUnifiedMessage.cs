namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces
{
    using System;
    using System.Text.Json.Serialization;
    using Dratavo.Mellerex.Share.Interfaces;

    /// <summary>
    /// Defines the contract to be implemented by all types of messages.
    /// </summary>
    public interface IUnifiedMessage : IMessageValidator
    {
        /// <summary>
        /// Id of the Request Object
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Used to indicate state in Acknowledge and Response Message.
        /// </summary>
        int? Status { get; set; }

        /// <summary>
        /// Name of the message.
        /// </summary>
        string MessageName { get; set; }

        /// <summary>
        /// Defines the type of the message.
        /// 1) Request
        /// 2) Response
        /// 3) Event
        /// </summary>
        MessageType MessageType { get; set; }

        /// <summary>
        /// Source End Point of the message.
        /// </summary>
        MessageEndPoint Src { get; set; }

        /// <summary>
        /// Destination End Point of the message.
        /// </summary>
        MessageEndPoint Dst { get; set; }

        /// <summary>
        /// Actual Body of the message without encapsulation.
        /// </summary>
        object OriginalBody { get; set; }

        /// <summary>
        /// This property defines the 'Type' of Un-BoxedBody to be used while serializing the entire 'UnifiedMessage'.
        /// This property is be in built part of all endpoints of Unified Message and  must be ignored for serialization
        /// and deserialization using "System.Text.Json" default property. 
        /// </summary>
        [JsonIgnore]
        Type ObjectType { get; }

        /// <summary>
        /// Message which was Created By the Sender End.
        /// </summary>
        UnifiedMessageHeader OriginalMessage { get; set; }

        /// <summary>
        /// RequestBody to set
        /// </summary>
        /// <returns>Returns with body set</returns>
        public RequestBody GetBody();
    }
}
