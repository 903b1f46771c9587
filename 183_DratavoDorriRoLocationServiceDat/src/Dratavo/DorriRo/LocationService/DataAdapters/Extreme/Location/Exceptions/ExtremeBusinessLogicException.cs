using System;
using System.Net;
using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Exceptions
{
    /// <summary>
    /// Custom exception for Extreme API communication errors with detailed error information.
    /// </summary>
    public class ExtremeBusinessLogicException : BusinessLogicException
    {
        // Extreme-specific built-in errors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtremeBusinessLogicException"/> class with custom error details.
        /// </summary>
        /// <param name="errorCode">Custom error code.</param>
        /// <param name="message">Custom error message.</param>
        /// <param name="innerException">Inner exception for additional context.</param>
        /// <param name="statusCode">Optional HTTP status code. Defaults to <see cref="HttpStatusCode.UnprocessableEntity"/>.</param>
        private ExtremeBusinessLogicException(string errorCode, string message, Exception innerException, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity)
            : base(errorCode, message, innerException, statusCode) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtremeBusinessLogicException"/> class with custom error details but no inner exception.
        /// </summary>
        /// <param name="errorCode">Custom error code.</param>
        /// <param name="message">Custom error message.</param>
        /// <param name="statusCode">Optional HTTP status code. Defaults to <see cref="HttpStatusCode.UnprocessableEntity"/>.</param>
        private ExtremeBusinessLogicException(string errorCode, string message, HttpStatusCode statusCode = HttpStatusCode.UnprocessableEntity)
            : base(errorCode, message, statusCode) { }
        /// <summary>
        /// Unknown Extreme exception
        /// </summary>
        public static ExtremeBusinessLogicException UnknownExtremeException(string message, Exception innerException) => new(
                    errorCode: "ls_Extreme_UnknownException",
                    message: $"Unable to connect to Extreme: {message}",
                    innerException: innerException,
                    statusCode: HttpStatusCode.UnprocessableEntity);
        /// <summary>
        /// Exception indicating the floor image could not be fetched.
        /// </summary>
        /// <remarks>
        /// This typically occurs when the Extreme Cloud API call to retrieve
        /// the floor image endpoint fails or returns an unexpected status code.
        /// </remarks>
        /// <returns>
        /// An <see cref="ExtremeBusinessLogicException"/> with:
        /// <list type="bullet">
        /// <item><description>ErrorCode: "ls_Extreme_FloorImageUnavailable"</description></item>
        /// <item><description>Message: "Unable to fetch Extreme Floor image."</description></item>
        /// <item><description>HttpStatusCode: HttpStatusCode.UnprocessableEntity</description></item>
        /// </list>
        /// </returns>
        public static ExtremeBusinessLogicException ExtremeFloorImageUnavailable() => new(
                   errorCode: "ls_Extreme_FloorImageUnavailable",
                   message: "Unable to fetch Extreme Floor image.",
                   statusCode: HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// Exception indicating the map hierarchy could not be fetched.
        /// </summary>
        /// <remarks>
        /// This typically occurs when the Extreme Cloud API call to retrieve
        /// the map hierarchy endpoint fails or returns an unexpected status code.
        /// </remarks>
        /// <returns>
        /// An <see cref="ExtremeBusinessLogicException"/> with:
        /// <list type="bullet">
        /// <item><description>ErrorCode: "ls_Extreme_MapHierarchyUnavailable"</description></item>
        /// <item><description>Message: "Unable to fetch valid Extreme Map Hierarchy."</description></item>
        /// <item><description>HttpStatusCode: HttpStatusCode.UnprocessableEntity</description></item>
        /// </list>
        /// </returns>
        public static ExtremeBusinessLogicException ExtremeMapHierarchyUnavailable() => new(
                   errorCode: "ls_Extreme_MapHierarchyUnavailable",
                   message: "Unable to fetch valid Extreme Map Hierarchy.",
                   statusCode: HttpStatusCode.UnprocessableEntity);


        /// <summary>
        /// Exception indicating the floor could not be fetched.
        /// </summary>
        /// <returns>
        /// An <see cref="ExtremeBusinessLogicException"/> with:
        /// <list type="bullet">
        /// <item><description>ErrorCode: "ls_Extreme_FloorUnavailable"</description></item>
        /// <item><description>Message: "Unable to fetch Extreme Floor."</description></item>
        /// <item><description>HttpStatusCode: HttpStatusCode.UnprocessableEntity</description></item>
        /// </list>
        /// </returns>
        public static ExtremeBusinessLogicException ExtremeFloorUnavailable() => new(
                   errorCode: "ls_Extreme_FloorUnavailable",
                   message: "Unable to fetch Extreme Floor.",
                   statusCode: HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// Exception indicating that the Extreme call could not be authenticated.
        /// </summary>
        /// <remarks>
        /// This typically occurs when the authentication request to the Extreme API fails,
        /// returns an unexpected status code, or encounters a DNS resolution error.
        /// </remarks>
        /// <returns>
        /// An <see cref="ExtremeBusinessLogicException"/> with:
        /// <list type="bullet">
        /// <item><description>ErrorCode: "ls_Extreme_AuthenticationException"</description></item>
        /// <item><description>Message: "Unable to authenticate Extreme call."</description></item>
        /// <item><description>HttpStatusCode: HttpStatusCode.UnprocessableEntity</description></item>
        /// </list>
        /// </returns>
        public static ExtremeBusinessLogicException ExtremeUnableToAuthenticate() => new(
                   errorCode: "ls_Extreme_AuthenticationException",
                   message: "Unable to authenticate Extreme call.",
                   statusCode: HttpStatusCode.UnprocessableEntity);

        /// <summary>
        /// Exception indicating the floor id could not be parsed properly.
        /// </summary>
        /// <remarks>
        /// This typically occurs when the floor id is not of '288343131|36' type.
        /// </remarks>
        /// <returns>
        /// An <see cref="ExtremeBusinessLogicException"/> with:
        /// <list type="bullet">
        /// <item><description>ErrorCode: "ls_Extreme_UnableToParseFloorId"</description></item>
        /// <item><description>Message: "Unable to parse Extreme Floor Id"</description></item>
        /// <item><description>HttpStatusCode: HttpStatusCode.UnprocessableEntity</description></item>
        /// </list>
        /// </returns>
      
        public static ExtremeBusinessLogicException UnableToParesFloorId() => new(
                   errorCode: "ls_Extreme_UnableToParseFloorId",
                   message: $"Unable to parse Extreme Floor Id",
                   statusCode: HttpStatusCode.UnprocessableEntity);
    }
}
