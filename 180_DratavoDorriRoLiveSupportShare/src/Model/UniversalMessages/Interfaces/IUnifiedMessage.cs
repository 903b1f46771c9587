/*
 * Common shape of a unified message: an id, an optional status, a name, a type, source and
 * destination endpoints, the raw body and the originating header. Through IMessageValidator it can
 * also validate itself.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces
{
    public interface IUnifiedMessage : IMessageValidator
    {
        Int32 Id { get; set; }
        Int32? Status { get; set; }
        String MessageName { get; set; }
        MessageType MessageType { get; set; }
        MessageEndPoint Src { get; set; }
        MessageEndPoint Dst { get; set; }
        Object OriginalBody { get; set; }
        /// <summary>
        /// ObjectType is read-only and left out of System.Text.Json serialization.
        /// </summary>
        [JsonIgnore]
        Type ObjectType { get; }
        UnifiedMessageHeader OriginalMessage { get; set; }

        RequestBody GetBody();
    }
}
