/*
 * MediatR pipeline step that logs each request's type name at debug level, then forwards it
 * unchanged and returns the next handler's result.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Behaviours;

public sealed class LoggingBehavior<T1, T2> (
    ILogger<LoggingBehavior<T1, T2>> logger
    ) : IPipelineBehavior<T1, T2>
{
    public async Task<T2> Handle(T1 request, RequestHandlerDelegate<T2> next, CancellationToken cancellationToken)
    {
        logger.LogDebug("Bus processing => {Message}", typeof(T1).Name);
        return await next();
    }
}
