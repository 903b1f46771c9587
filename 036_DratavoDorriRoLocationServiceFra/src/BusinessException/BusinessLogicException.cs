/*
 * Carries an error code and HTTP status with an exception, the status defaulting to 422
 * Unprocessable Entity when callers give none.
 */
using System.Net;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;

public class BusinessLogicException : Exception
{
    protected const HttpStatusCode DefaultStatusCode = HttpStatusCode.UnprocessableEntity;

    public string Code { get; }

    /// <summary>
    /// Both constructors overwrite this initializer, but init still lets an object initializer
    /// replace it afterwards.
    /// </summary>
    public HttpStatusCode StatusCode { get; init; } = DefaultStatusCode;

    public BusinessLogicException(string errorCode, string message, HttpStatusCode statusCode = DefaultStatusCode) : base(message)
    {
        Code = errorCode;
        StatusCode = statusCode;
    }

    public BusinessLogicException(string errorCode, string message, Exception originalException, HttpStatusCode statusCode = DefaultStatusCode) : base(message, originalException)
    {
        Code = errorCode;
        StatusCode = statusCode;
    }
}
