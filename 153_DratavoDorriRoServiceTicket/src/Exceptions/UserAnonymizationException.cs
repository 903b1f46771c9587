/*
 * Defines the business-logic failure raised when a user anonymization request is refused, with one
 * static factory per refusal reason. Each factory pairs a fixed GUID error code with a fixed
 * message and hands both to BusinessLogicException through the private constructor. Because that
 * constructor is private, instances can only come from these three factories. None of the
 * factories passes message parameters, so the templates contain no placeholders.
 */
using System;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Service.Ticket.Exceptions
{
    public sealed class UserAnonymizationException : BusinessLogicException
    {
        /// <summary>
        /// The codes are public so code that catches the exception can tell the three refusal
        /// reasons apart by GUID instead of by message text.
        /// </summary>
        public static readonly Guid CannotAnonymizeCurrentUserErrorCode = Guid.Parse(input: "7838E239-BDBE-ADB1-B9D5-6E83045414A3");
        public static readonly Guid CannotAnonymizeAnonymousUserErrorCode = Guid.Parse(input: "76AE35E9-D410-AB7E-92A1-71C2F381F875");
        public static readonly Guid CannotAnonymizeActiveMobiControlUserErrorCode = Guid.Parse(input: "18285902-1DEE-4C53-BA6A-DDD9B6BACA10");

        private const string CannotAnonymizeCurrentUserMessageTemplate = "Cannot anonymize current user";
        private const string CannotAnonymizeAnonymousUserMessageTemplate = "Cannot anonymize anonymous user";
        private const string CannotAnonymizeActiveMobiControlUserMessageTemplate = "Cannot anonymize active MobiControl user";

        public static UserAnonymizationException CannotAnonymizeCurrentUser()
        {
            return new UserAnonymizationException(errorCode: CannotAnonymizeCurrentUserErrorCode, messageTemplate: CannotAnonymizeCurrentUserMessageTemplate);
        }

        public static UserAnonymizationException CannotAnonymizeAnonymousUser()
        {
            return new UserAnonymizationException(errorCode: CannotAnonymizeAnonymousUserErrorCode, messageTemplate: CannotAnonymizeAnonymousUserMessageTemplate);
        }

        public static UserAnonymizationException CannotAnonymizeActiveMobiControlUser()
        {
            return new UserAnonymizationException(errorCode: CannotAnonymizeActiveMobiControlUserErrorCode, messageTemplate: CannotAnonymizeActiveMobiControlUserMessageTemplate);
        }

        /// <summary>
        /// No factory passes errorMessageParameters, so the params array arrives empty rather than
        /// null.
        /// </summary>
        private UserAnonymizationException(Guid errorCode, string messageTemplate, params string[] errorMessageParameters) : base(errorCode: errorCode, messageTemplate: messageTemplate, errorMessageParameters: errorMessageParameters)
        {
        }
    }
}
