/*
 * Pairs a body type with the message kinds it may appear in and a set of option flags, and answers
 * questions about those flags. Several option flags can be set at once, and each query method
 * checks only its own flag with HasFlag.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public class ContentRegistrationMetadata
    {
        public MessageType ValidTypesFlag;
        public MetadataOptions Options;

        public ContentRegistrationMetadata() { }

        public ContentRegistrationMetadata(System.Type bodyType, MessageType validTypesFlag, MetadataOptions options)
        {
            this.BodyType = bodyType;
            this.ValidTypesFlag = validTypesFlag;
            this.Options = options;
        }

        public Type BodyType { get; set; }

        public bool IsRequestContentLess()
        {
            return this.Options.HasFlag(MetadataOptions.RequestContentLess);
        }

        public bool IsResponseContentLess()
        {
            return this.Options.HasFlag(MetadataOptions.ResponseContentLess);
        }

        public bool IsContentLess(MessageType messageType)
        {
            // Any value other than MessageType.Request is checked against ResponseContentLess. For
            // example, if only RequestContentLess is set, a Request gives true and any other kind
            // gives false.
            return messageType == MessageType.Request ? IsRequestContentLess() : IsResponseContentLess();
        }

        public bool TargetUser()
        {
            return this.Options.HasFlag(MetadataOptions.TargetUser);
        }

        public bool TargetServer()
        {
            return this.Options.HasFlag(MetadataOptions.TargetServer);
        }
    }
}
