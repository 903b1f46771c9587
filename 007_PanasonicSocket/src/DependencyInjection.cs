/*
 * Registers the service's dependencies on the host. It routes Microsoft logging through Serilog
 * and sets up the socket producer with the collection feature, the advertised topics and the
 * socket identity. It also adds the connection status handler that the feature receives.
 */
using Microsoft.Extensions.DependencyInjection;
using PanasonicSocket.controller;
using PanasonicSocket.features;
using Serilog;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Models;

namespace PanasonicSocket;

internal static class DependencyInjection
{
    internal static void AddPanasonicSocketServices(this IServiceCollection services, bool isSmartBattery)
    {
        services.AddLogging(x =>
        {
            x.ClearProviders();
            x.AddSerilog();
        });

        services.AddXtSockProducerServices(socket =>
        {
            //add the feature handler
            socket.AddIFeature<CollectionController>();

            //add experiences in socket
             socket.AdvertisePlugins(DataList.Get());

            //Config
            socket.AddSocketDetails(new SocketConfig("windows.smartbattery.panasonic", "laptop", "smartbattery"));
        });

        // Transient, so each resolve gets its own handler with its own connection counter.
        services.AddTransient<DorriroStatusHandler>();
    }
}
