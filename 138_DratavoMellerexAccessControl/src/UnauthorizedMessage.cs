/*
 * An exception message for a denied request, carrying an optional user id and the same permission
 * and feature-flag bits as AccessControlResult.
 */
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using System;

namespace Dratavo.Mellerex.AccessControl
{
    public class UnauthorizedMessage : ExceptionMessage
    {
        public Guid? UserId { get; set; }

        public bool HasPermission { get; set; }

        public bool IsFeatureEnabled { get; set; }

        public bool HasAccess => HasPermission && IsFeatureEnabled;

        /// <summary>
        /// Always built with "Forbidden" and the default ErrorCode.
        /// </summary>
        public UnauthorizedMessage() : base("Forbidden", default(ErrorCode)) { }
    }
}
