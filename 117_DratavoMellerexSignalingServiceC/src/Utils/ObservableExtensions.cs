/*
 * Rx operators that gate a stream of incoming messages before handlers see them. Authorize passes
 * items whose connection is authenticated, and IsAllowed asks the connection whether a named
 * feature is allowed. Rejected items are logged and then passed to the caller's onError callback
 * or answered with a forbidden reply. Errors and completion of the source pass straight through.
 */
using System.Reactive.Linq;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;

namespace Dratavo.Mellerex.SignalingService.Common.Utils;

public static class ObservableExtensions
{
    /// <summary>
    /// The mapper picks the connection for each item. Rejected items are left out of the output,
    /// and the onError task is started but not awaited.
    /// </summary>
    public static IObservable<T> Authorize<T>(this IObservable<T> source, Func<T, ISignalingConnection> mapper, Func<T, Task>? onError = null)
    {
        return Observable.Create<T>(observer => source.Subscribe(
            onNext: message =>
            {
                var connection = mapper(message);
                if (connection.IsAuthenticated)
                {
                    observer.OnNext(message);
                }
                else
                {
                    onError?.Invoke(message);
                    Console.Error.WriteLine($"Connection is not authorized to process the given message {message}");
                }
            },
            onError: observer.OnError,
            onCompleted: observer.OnCompleted)
        );
    }
    
    /// <summary>
    /// The access check is awaited inside the subscription callback. A denial, or any exception
    /// from the check, goes to ReportNotAuthorized instead of the output.
    /// </summary>
    public static IObservable<ConnectionMessage<T>> IsAllowed<T>(this IObservable<ConnectionMessage<T>> source, string chatFeature, Func<ConnectionMessage<T>, Exception, Task>? onError = null) where T : RequestBody
    {
        return Observable.Create<ConnectionMessage<T>>(observer => source.Subscribe(
            onNext: async request =>
            {
                try
                {
                    var hasAccess = await request.Connection.CheckAccess(chatFeature);
                    if (hasAccess.HasAccess)
                    {
                        observer.OnNext(request);
                    }
                    else
                    {
                        await ReportNotAuthorized(request, onError, new UserNotAllowedException(chatFeature, hasAccess));
                    }
                }
                catch (Exception exc)
                {
                    await ReportNotAuthorized(request, onError, exc);
                    
                }
            },
            onError: observer.OnError,
            onCompleted: observer.OnCompleted)
        );
    }

    /// <summary>
    /// A caller-supplied onError replaces the default reply. Otherwise a UserNotAllowedException
    /// adds its permission and feature-enabled flags to the forbidden reply, and any other
    /// exception gets a plain forbidden reply.
    /// </summary>
    private static Task ReportNotAuthorized<T>(ConnectionMessage<T> request, Func<ConnectionMessage<T>, Exception, Task>? onError, Exception e) where T : RequestBody
    {
        Console.Error.WriteLine($"Connection is not allowed to process the given message {request.Message}");
        if (onError != null)
        {
            return onError(request, e);
        }

        if (e is not UserNotAllowedException specific)
        {
            return request.Connection.ReplyForbidden(request.Message);
        }

        var access = specific.AccessControlResult;
        return request.Connection.ReplyForbidden(request.Message, new UnauthorizedMessage
        {
            HasPermission = access.HasPermission,
            IsFeatureEnabled = access.IsFeatureEnabled
        });
    }
}
