using System;
using System.Reactive.Linq;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;

/// <summary>
/// Extension methods for observables
/// </summary>
public static class ObservableExtensions
{
    /// <summary>
    /// Filters the observable to only pass through messages that are authorized
    /// </summary>
    /// <param name="source">The observable</param>
    /// <param name="mapper">A method to select the Connection out of a message</param>
    /// <param name="onError">A callback that's invoked whenever an authentication error occurs</param>
    /// <typeparam name="T">The message type</typeparam>
    /// <returns></returns>
    public static IObservable<T> Authorize<T>(this IObservable<T> source, Func<T, ISignalingConnection> mapper, Func<T, Task>? onError = null) =>
        Observable.Create<T>(observer => source.Subscribe(message =>
            {
                // Each message is checked against its own connection's state at the moment it
                // arrives, so a connection that signs in later has its later messages passed on.
                var isAuthorized = mapper(message).IsAuthenticated;
                if (isAuthorized)
                {
                    // Errors and completion from the source are forwarded unchanged, so only
                    // refused messages are dropped; the stream itself keeps running.
                    observer.OnNext(message);
                }
                else
                {
                    // The returned task is not awaited, so the error callback runs alongside the
                    // log line and a failure inside it never reaches this observer.
                    onError?.Invoke(message);
                    Console.Error.WriteLine($"Connection is not authorized to process the given message {message}");
                }
            },
            observer.OnError,
            observer.OnCompleted)
        );

    /// <summary>
    /// Filters the observable to only pass through messages the user is allowed to access,
    /// signaling the client via replying with Forbidden if the user does not have access
    /// </summary>
    /// <param name="source"></param>
    /// <param name="chatFeature">The chat feature that the request is based on, example chat.initial-request</param>
    /// <param name="onError">An optional error handler called when the access control check throws an error or denies access</param>
    /// <typeparam name="T">The message type</typeparam>
    /// <returns></returns>
    public static IObservable<ConnectionMessage<T>> IsAllowed<T>(this IObservable<ConnectionMessage<T>> source,
        string chatFeature,
        Func<ConnectionMessage<T>, Exception, Task>? onError = null) where T : RequestBody =>
        source.Select(request => Observable.StartAsync(async () =>
            {
                // Each check starts as its message arrives, but messages are passed on one at a
                // time in the order they arrived, and completion only once every pending check
                // has finished.
                try
                {
                    // A throwing access check is caught below and treated like a denial, so the
                    // message is refused rather than ending the stream with an error.
                    var accessControlResponse = await request.Connection.CheckAccess(chatFeature);
                    if (accessControlResponse.HasAccess)
                    {
                        return true;
                    }
                    else
                    {
                        // Wrapping the denial keeps the access result, so the Forbidden reply can
                        // tell the client whether permission or the feature was missing.
                        await HandleError(request, onError,
                            new UserNotAllowedException(chatFeature, accessControlResponse));
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        await HandleError(request, onError, e);
                    }
                    catch (Exception handlerException)
                    {
                        Console.Error.WriteLine($"Failed to handle the error for message {request.Message}: {handlerException}");
                    }
                }

                return false;
            }).Where(isAllowed => isAllowed).Select(_ => request))
            .Concat();

    /// <summary>
    /// A supplied error handler replaces the default Forbidden reply entirely; the caller then
    /// decides what, if anything, the client receives.
    /// </summary>
    private static Task HandleError<T>(ConnectionMessage<T> request, Func<ConnectionMessage<T>, Exception, Task>? onError, Exception e)
        where T : RequestBody
    {
        Console.Error.WriteLine($"Connection is not allowed to process the given message {request.Message}");

        if (onError is not null)
        {
            return onError(request, e);
        }

        // Any exception other than a denial gets a Forbidden reply with no details, since there is
        // no access result to report.
        if (e is not UserNotAllowedException accessControlError)
        {
            return request.Connection!.ReplyForbidden(request.Message, null);
        }

        var accessControlResult = accessControlError.AccessControlResult;
        return request.Connection!.ReplyForbidden(request.Message, new UnauthorizedMessage()
        {
            HasPermission = accessControlResult.HasPermission,
            IsFeatureEnabled = accessControlResult.IsFeatureEnabled
        });
    }
}
