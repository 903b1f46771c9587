/*
 * Builds the business-logic errors raised for Cisco Spaces failures. Both constructors are
 * private, so instances come only from the static factories. Each factory pairs a fixed error code
 * with a fixed message and passes HTTP 422 UnprocessableEntity. Factories that take an inner
 * exception wrap a connection or transport failure. Parameterless ones report data that could not
 * be fetched and carry no cause. Only UnknownCiscoSpacesException mixes caller text into its
 * message.
 */
using System.Net;

using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Exceptions;

public class CiscoSpacesBusinessLogicException : BusinessLogicException
{
    /// <summary>
    /// The status defaults to 422, and every factory also passes 422 explicitly.
    /// </summary>
    private CiscoSpacesBusinessLogicException(string errorCode, string message, Exception innerException, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity)
        : base(errorCode, message, innerException, statusCode)
    {
    }

    /// <summary>
    /// This overload has no inner exception and is used by the parameterless fetch-failure
    /// factories.
    /// </summary>
    private CiscoSpacesBusinessLogicException(string errorCode, string message, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity)
        : base(errorCode, message, statusCode)
    {
    }

    /// <summary>
    /// The caller's text is appended to a fixed prefix. For example, a message of "reset by peer"
    /// yields "Unable to connect to Cisco Spaces: reset by peer" with code
    /// ls_CiscoSpaces_UnknownException.
    /// </summary>
    public static CiscoSpacesBusinessLogicException UnknownCiscoSpacesException(string message, Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_UnknownException",
            "Unable to connect to Cisco Spaces: " + message,
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Reports status 422, not 401, and the message names both the URL and the key as possible
    /// causes.
    /// </summary>
    public static CiscoSpacesBusinessLogicException UnauthorizedException(Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_Unauthorized",
            "Unauthorized: invalid URL or Api Key",
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Also reports 422, not 404, with the failure attributed to the configured URL.
    /// </summary>
    public static CiscoSpacesBusinessLogicException UrlNotFound(Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_UrlNotFound",
            "Not found: invalid URL",
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// The inner exception keeps the original timeout details, while the message stays fixed.
    /// </summary>
    public static CiscoSpacesBusinessLogicException Timeout(Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_Timeout",
            "Unable to connect to Cisco Spaces. The connection has timed out",
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Covers name-resolution failure, as distinct from reaching a host that returns not-found
    /// (UrlNotFound).
    /// </summary>
    public static CiscoSpacesBusinessLogicException HostNotFound(Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_HostNotFound",
            "Unable to connect to Cisco Spaces. No such host is known",
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Wraps a failure where the provider was reached or expected but did not serve requests.
    /// </summary>
    public static CiscoSpacesBusinessLogicException CiscoSpacesIsUnavailable(Exception innerException)
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_Unavailable",
            "Unable to connect to Cisco Spaces. Data provider is unavailable",
            innerException,
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Has no inner exception, so the cause must be logged before this is thrown if it is needed.
    /// </summary>
    public static CiscoSpacesBusinessLogicException CiscoSpacesFloorImageUnavailable()
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_FloorImageUnavailable",
            "Unable to fetch Cisco Spaces Floor image.",
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// The message says "valid", so this also covers a hierarchy that was returned but unusable.
    /// </summary>
    public static CiscoSpacesBusinessLogicException CiscoSpacesMapHierarchyUnavailable()
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_MapHierarchyUnavailable",
            "Unable to fetch valid Cisco Spaces Map Hierarchy.",
            HttpStatusCode.UnprocessableEntity);
    }

    public static CiscoSpacesBusinessLogicException CiscoSpacesFloorUnavailable()
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_FloorUnavailable",
            "Unable to fetch Cisco Spaces Floor.",
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Like the other fetch factories, the code string is the stable identifier, while the message
    /// is free text.
    /// </summary>
    public static CiscoSpacesBusinessLogicException CiscoSpacesClientsUnavailable()
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_ClientsUnavailable",
            "Unable to fetch Cisco Spaces Clients.",
            HttpStatusCode.UnprocessableEntity);
    }

    /// <summary>
    /// Unlike its siblings, this message has no trailing period.
    /// </summary>
    public static CiscoSpacesBusinessLogicException CiscoSpacesAccessPointsUnavailable()
    {
        return new CiscoSpacesBusinessLogicException(
            "ls_CiscoSpaces_AccessPointsUnavailable",
            "Unable to fetch Cisco Spaces Access Points",
            HttpStatusCode.UnprocessableEntity);
    }
}
