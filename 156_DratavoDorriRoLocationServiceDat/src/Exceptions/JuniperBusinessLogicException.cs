/*
 * Builds the Juniper-specific business errors. Both constructors are private, so instances come
 * only from the static factory methods. Each factory pairs a fixed error code starting with
 * "ls_Juniper_" with a message. No factory passes a status code, so every instance carries
 * UnprocessableEntity as its HTTP status. Callers throw whichever factory result matches the
 * failure they observed.
 */
using System.Net;

using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Exceptions;

#pragma warning disable CA1032, RCS1194 // Implement standard exception constructors
/// <summary>
///     Exception wrapper to throw errors in the Juniper web operations
/// </summary>
[Serializable]
public sealed class JuniperBusinessLogicException : BusinessLogicException
{
    /// <summary>
    /// Keeps the underlying cause. Only Timeout(Exception), and InvalidFormat when given a non-null
    /// cause, reach this constructor.
    /// </summary>
    private JuniperBusinessLogicException(string errorCode, string message, Exception innerException, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity) : base(errorCode, message, innerException, statusCode)
    {
    }

    /// <summary>
    /// Used by every factory that has no cause to attach.
    /// </summary>
    private JuniperBusinessLogicException(string errorCode, string message, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity) : base(errorCode, message, statusCode)
    {
    }

    public static JuniperBusinessLogicException FloorImageUnavailable()
    {
        return new JuniperBusinessLogicException("ls_Juniper_FloorImageUnavailable", "Unable to fetch Juniper floor image.");
    }

    /// <summary>
    /// Shares the code and message of the parameterless Timeout, and also records the exception
    /// that triggered it.
    /// </summary>
    public static JuniperBusinessLogicException Timeout(Exception innerException)
    {
        return new JuniperBusinessLogicException("ls_Juniper_Timeout", "Juniper query is timed out.", innerException);
    }

    public static JuniperBusinessLogicException Timeout()
    {
        return new JuniperBusinessLogicException("ls_Juniper_Timeout", "Juniper query is timed out.");
    }

    public static JuniperBusinessLogicException Unauthorized()
    {
        return new JuniperBusinessLogicException("ls_Juniper_Unauthorized", "Unable to authenticate Juniper call.");
    }

    public static JuniperBusinessLogicException UrlNotFound()
    {
        return new JuniperBusinessLogicException("ls_Juniper_UrlNotFound", "Juniper cloud url is not found.");
    }

    public static JuniperBusinessLogicException Unavailable()
    {
        return new JuniperBusinessLogicException("ls_Juniper_Unavailable", "Juniper cloud is not available.");
    }

    public static JuniperBusinessLogicException TooManyRequests()
    {
        return new JuniperBusinessLogicException("ls_Juniper_TooManyRequests", "Too many requests, Juniper cloud is not available");
    }

    public static JuniperBusinessLogicException UnknownException()
    {
        return new JuniperBusinessLogicException("ls_Juniper_UnknownException", "Unknown Juniper exception.");
    }

    /// <summary>
    /// Unlike the other factories, the message comes from the caller, so it can describe which id
    /// was rejected.
    /// </summary>
    public static JuniperBusinessLogicException InvalidId(string message)
    {
        return new JuniperBusinessLogicException("ls_Juniper_InvalidId", message);
    }

    /// <summary>
    /// A null cause selects the constructor without an inner exception. Both branches produce the
    /// same code and message, so the results differ only in InnerException.
    /// </summary>
    public static JuniperBusinessLogicException InvalidFormat(Exception? innerException = null)
    {
        return innerException is null
            ? new JuniperBusinessLogicException("ls_Juniper_InvalidFormat", "Unable to parse http response")
            : new JuniperBusinessLogicException("ls_Juniper_InvalidFormat", "Unable to parse http response", innerException);
    }
}
