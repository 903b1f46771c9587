/*
 * Creates the business-logic exceptions that the Aruba location adapter throws, each with a fixed
 * error code, a message and an HTTP status. Both constructors are private, so the static factories
 * below are the only way to build one. Every factory passes UnprocessableEntity as the status.
 * Some factories also take an inner exception and pass it on to the BusinessLogicException base.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions
{
    [PublicAPI]
    public class ArubaBusinessLogicException : BusinessLogicException
    {
        /// <summary>
        /// The private constructor without an inner exception defaults to UnprocessableEntity when
        /// no status is given.
        /// </summary>
        private ArubaBusinessLogicException(string errorCode, string message, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity) : base(errorCode, message, statusCode)
        {

        }

        private ArubaBusinessLogicException(string errorCode, string message, Exception innerException, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity) : base(errorCode, message, innerException, statusCode)
        {
        }

        public static ArubaBusinessLogicException ArubaFloorImageUnavailable() =>
            new("ls_Aruba_FloorImageUnavailable", "Unable to fetch Aruba Floor Image.", HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// The inner exception is optional here. When it is null, the constructor without an inner
        /// exception is used. The message text differs slightly between the two branches.
        /// </summary>
        public static ArubaBusinessLogicException Unauthorized(Exception innerException = null) =>
            innerException is null
                ? new ArubaBusinessLogicException("ls_Aruba_Unauthorized", "Unable to Authenticate Aruba", HttpStatusCode.UnprocessableEntity)
                : new ArubaBusinessLogicException("ls_Aruba_Unauthorized", "Unable to authenticate Aruba.", innerException, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException TooManyRequests(Exception innerException) => new("ls_Aruba_TooManyRequests",
            "Too many requests per day. Aruba has reached it's API Limit."
            , innerException, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException NotFound(Exception innerException) =>
            new("ls_Aruba_NotFound", "Unable to connect to Aruba, not found", innerException, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException InvalidRestApiCredentials(Exception innerException) =>
            new("ls_Aruba_InvalidRestApiUrl", "Unable to connect to Aruba, invalid Rest API Url", innerException, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException InvalidAuthenticationCredentials(Exception innerException) =>
            new("ls_Aruba_InvalidAuthenticationCredentials", "Unable to connect to Aruba, invalid Authentication Credentials", innerException, HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// The caller's text is added after a fixed prefix. For example, "bad gateway" becomes
        /// "Unable to connect to Aruba: bad gateway".
        /// </summary>
        public static ArubaBusinessLogicException UnknownException(string message, Exception innerException) =>
            new("ls_Aruba_UnknownException", $"Unable to connect to Aruba: {message}", innerException, HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// The inner exception is required here but may still be null. A null value selects the
        /// constructor without an inner exception, and both branches give the same code and
        /// message.
        /// </summary>
        public static ArubaBusinessLogicException Timeout(Exception innerException) =>
            innerException is null
                ? new ArubaBusinessLogicException("ls_Aruba_Timeout", "Unable to connect to Aruba. The connection has timed out", HttpStatusCode.UnprocessableEntity)
                : new ArubaBusinessLogicException("ls_Aruba_Timeout", "Unable to connect to Aruba. The connection has timed out", innerException, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException ArubaIsUnavailable(Exception innerException) =>
            new("ls_Aruba_Unavailable", "Unable to connect to Aruba. Data provider is unavailable", innerException, HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// The caller supplies the whole message, and no inner exception is attached.
        /// ArubaAccessPointsUnavailable below follows the same pattern.
        /// </summary>
        public static ArubaBusinessLogicException InvalidFormat(string message) =>
            new("ls_Aruba_InvalidFormat", message, HttpStatusCode.UnprocessableEntity);

        public static ArubaBusinessLogicException ArubaAccessPointsUnavailable(string message) =>
            new("ls_Aruba_AccessPointsUnavailable", message, HttpStatusCode.UnprocessableEntity);
    }
}
