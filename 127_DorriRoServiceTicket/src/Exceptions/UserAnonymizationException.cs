/*
 * Defines a business-logic exception for refused user anonymization. Instances can only come from
 * its three static factories, and each factory pairs one fixed GUID error code with one fixed
 * message.
 */
using Dratavo.HelpDesk.Framework.Core;
using System;

namespace DorriRo.Service.Ticket.Exceptions;

public sealed class UserAnonymizationException : BusinessLogicException
{
    /// <summary>
    /// Each factory below uses one of these codes. They are public, so other code can compare an
    /// error code against them.
    /// </summary>
    public static readonly Guid CannotAnonymizeCurrentUserErrorCode = Guid.Parse("7838E239-BDBE-ADB1-B9D5-6E83045414A3");
    public static readonly Guid CannotAnonymizeAnonymousUserErrorCode = Guid.Parse("76AE35E9-D410-AB7E-92A1-71C2F381F875");
    public static readonly Guid CannotAnonymizeActiveMobiControlUserErrorCode = Guid.Parse("18285902-1DEE-4C53-BA6A-DDD9B6BACA10");

    public static UserAnonymizationException CannotAnonymizeCurrentUser()
    {
        return new UserAnonymizationException(CannotAnonymizeCurrentUserErrorCode, "Cannot anonymize current user");
    }

    public static UserAnonymizationException CannotAnonymizeAnonymousUser()
    {
        return new UserAnonymizationException(CannotAnonymizeAnonymousUserErrorCode, "Cannot anonymize anonymous user");
    }

    public static UserAnonymizationException CannotAnonymizeActiveMobiControlUser()
    {
        return new UserAnonymizationException(CannotAnonymizeActiveMobiControlUserErrorCode, "Cannot anonymize active MobiControl user");
    }

    /// <summary>
    /// The constructor is private, so the factories are the only way to build this exception. They
    /// pass no parameters, so errorMessageParameters arrives as an empty array.
    /// </summary>
    private UserAnonymizationException(Guid errorCode, string messageTemplate, params string[] errorMessageParameters)
        : base(errorCode, messageTemplate, errorMessageParameters)
    {
    }
}
