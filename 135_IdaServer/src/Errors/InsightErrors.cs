/*
 * Exception types that each carry an HTTP status, so throwing one states which status the failed
 * request should get. Every subclass passes a fixed status, a null error code and a default
 * message to the base constructor. Some subclasses also forward an inner exception.
 */
namespace Ida.Server.Errors;

internal class InsightHttpError : Exception
{
    public string? Name { get; set; }
    public object? Value { get; set; }
    /// <summary>
    /// The constructor always overwrites this, so the 500 initializer only restates the
    /// constructor's own default.
    /// </summary>
    public int Status { get; set; } = StatusCodes.Status500InternalServerError;

    /// <summary>
    /// All parameters are optional, so a bare new InsightHttpError() gives status 500, a null Name
    /// and the message "Generic Error".
    /// </summary>
    public InsightHttpError(
        int httpStatus = StatusCodes.Status500InternalServerError,
        string? errorCode = null,
        string message = "Generic Error",
        Exception? innerException = null
    )
        : base(message, innerException)
    {
        Status = httpStatus;
        // The error code is kept in Name. Every subclass here passes null, so their Name stays
        // null unless it is assigned later through the public setter.
        Name = errorCode;
    }
}

//Http 400
internal sealed class InvalidBodyContentError : InsightHttpError
{
    /// <summary>
    /// This is one of the types that forwards an inner exception, so a parse failure can be wrapped
    /// and still keep its cause.
    /// </summary>
    public InvalidBodyContentError(
        string message = "Expected JSON Object or Array",
        Exception? innerException = null
    )
        : base(StatusCodes.Status400BadRequest, null, message, innerException) { }
}

//Http 400
internal sealed class InsightBadRequestError : InsightHttpError
{
    public InsightBadRequestError(string message = "Bad Request")
        : base(StatusCodes.Status400BadRequest, null, message) { }
}

//Http 403
internal sealed class InsightUnauthorizedError : InsightHttpError
{
    public InsightUnauthorizedError(string message = "Unauthorized")
        : base(StatusCodes.Status403Forbidden, null, message) { }
}

//Http 401
internal sealed class InsightUnauthenticatedError : InsightHttpError
{
    public InsightUnauthenticatedError(string message = "Invalid Token")
        : base(StatusCodes.Status401Unauthorized, null, message) { }
}

//Http 404
internal sealed class InsightResourceNotFoundError : InsightHttpError
{
    public InsightResourceNotFoundError(string message = "Not Found")
        : base(StatusCodes.Status404NotFound, null, message) { }
}

//Http 500
internal sealed class InternalServiceError : InsightHttpError
{
    public InternalServiceError(string message = "Internal Service Error")
        : base(StatusCodes.Status500InternalServerError, null, message) { }
}

//Http 502
internal sealed class UpstreamServiceError : InsightHttpError
{
    public UpstreamServiceError(string message = "Bad Gateway")
        : base(StatusCodes.Status502BadGateway, null, message) { }
}

//Http 503
internal sealed class ServiceUnavailableError : InsightHttpError
{
    public ServiceUnavailableError(
        string message = "Service Unavailable",
        Exception? innerException = null
    )
        : base(StatusCodes.Status503ServiceUnavailable, null, message, innerException) { }
}

//Http 304
internal sealed class ResourceNotModifiedResponse : InsightHttpError
{
    /// <summary>
    /// This is a 304 success status rather than a failure. Deriving from InsightHttpError lets a
    /// not-modified outcome be thrown and end processing the same way as the errors.
    /// </summary>
    public ResourceNotModifiedResponse(string message = "Not Modified")
        : base(StatusCodes.Status304NotModified, null, message) { }
}
