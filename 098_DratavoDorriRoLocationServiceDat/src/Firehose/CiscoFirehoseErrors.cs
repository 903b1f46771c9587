/*
 * Holds the error codes and user-facing messages raised when Cisco Firehose activation fails,
 * together with a table that turns Cisco's free-text failure messages into those codes.
 * ReadResponse in CiscoCredentialsGenerator scans the table in order and uses the first entry
 * whose substring appears in Cisco's message, ignoring case. Messages matching no entry fall back
 * to the code supplied by the caller.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

/// <summary>Error codes and messages for Cisco Firehose activation failures.</summary>
public static class CiscoFirehoseErrors
{
    /// <summary>
    /// These codes become the ErrorCode of the ValidationFailure, so callers can tell failure kinds
    /// apart without parsing the message text.
    /// </summary>
    public const string ActivationFailureErrorCode = "CiscoFirehoseActivationFailure";
    public const string TokenValidationFailureErrorCode = "CiscoFirehoseValidationFailure";
    public const string TokenExpiryErrorCode = "CiscoFirehoseActivationTokenExpired";
    public const string TokenAlreadyUsedErrorCode = "CiscoFirehoseActionTokenAlreadyUsed";
    public const string TokenNotFoundErrorCode = "CiscoFirehoseActivationTokenNotFound";
    public const string TokenUnrecognisedErrorCode = "CiscoFirehoseActivationTokenUnrecognised";

    /// <summary>
    /// Each message pairs with the code of the same name above and is the text shown to the user.
    /// </summary>
    public const string ActivationFailureMessage = "Error while activating Cisco Firehose application";
    public const string TokenValidationFailureMessage = "Cisco Firehose Activation token signature is invalid";
    public const string TokenExpiryMessage = "Cisco Firehose activation token expired";
    public const string TokenAlreadyUsedMessage = "This activation token has already been used.";
    public const string TokenNotFoundMessage = "Cisco Firehose Activation failed. The token may belong to a different Cisco Spaces region.";

    /// <summary>No-action responses: Cisco message substring → validation error code and user-friendly message.</summary>
    public static readonly (string CiscoMessageContains, string ValidationErrorCode, string ValidationMessage)[] CiscoResponseToErrorMappings =
    [
        ("de-activated due to reactivation is processed", TokenAlreadyUsedErrorCode, TokenAlreadyUsedMessage),
        ("due to not able to find appId", TokenNotFoundErrorCode, TokenNotFoundMessage),
        ("Activation Token Invalid", TokenValidationFailureErrorCode, TokenValidationFailureMessage),
        ("Activation Token Expired", TokenExpiryErrorCode, TokenExpiryMessage),
    ];
}
