/*
 * Error message built with the text "Forbidden" and the default ErrorCode, carrying an optional
 * user id and the same permission and feature flags as AccessControlResult.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public class UnauthorizedMessage : ExceptionMessage
    {
        public UnauthorizedMessage() : base("Forbidden", default(ErrorCode))
        {
        }

        public Guid? UserId { get; set; }
        public bool HasPermission { get; set; }
        public bool IsFeatureEnabled { get; set; }
        public bool HasAccess => HasPermission && IsFeatureEnabled;
    }
}
