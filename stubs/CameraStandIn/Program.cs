// Starts the stand-in camera: the RTSP test stream and the ONVIF responder that hands out its URI.
// Usage: CameraStandIn [rtspPort=8554] [onvifPort=8080] [user=admin] [password=admin]
namespace CameraStandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var rtspPort = args.Length > 0 ? int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 8554;
        var onvifPort = args.Length > 1 ? int.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 8080;
        var user = args.Length > 2 ? args[2] : "admin";
        var password = args.Length > 3 ? args[3] : "admin";
        using var rtsp = new RtspCameraServer(user, password, rtspPort);
        Console.WriteLine($"RTSP stream: {rtsp.StreamUri}");
        await using var onvif = await OnvifResponder.StartAsync(rtsp.StreamUri, user, password, onvifPort);
        Console.WriteLine($"ONVIF device service: {onvif.DeviceServiceUrl}");
        await Task.Delay(Timeout.Infinite);
    }
}
