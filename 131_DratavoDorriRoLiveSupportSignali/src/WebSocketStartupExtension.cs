/*
 * Wires the WebSocket manager into an ASP.NET Core app: one method registers three singleton
 * services, and the other branches the pipeline so requests under a path pass through
 * WebSocketManagerMiddleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Middleware;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation;

public static class WebSocketStartupExtension
{
    public static IApplicationBuilder MapWebSocketManager(this IApplicationBuilder app, PathString path, ISocketMessageHandler handler)
    {
        // The handler passed in goes to the middleware's constructor as given; it is not resolved
        // from the container.
        return app.Map(path, _app => _app.UseMiddleware<WebSocketManagerMiddleware>(handler));
    }

    public static IServiceCollection AddWebSocketManager(this IServiceCollection services)
    {
        services.AddSingleton<IConnectionManager, ConnectionManager>();
        services.AddSingleton<ISocketMessageHandler, SocketMessageHandler>();
        services.AddSingleton<ISignalingMessageService, SignalingMessageService>();
        return services;
    }
}
