// Runs the stand-in for the vendor's deployment server until Enter is pressed; the port is the first
// argument, else the deployment server's port 5494.
using System;
using Server = Dratavo.MobiControl.DeploymentServer.Server;

namespace DeploymentServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : Server.DeploymentServerPort;
            using var standIn = new DeploymentServerStandIn(port);
            Console.WriteLine($"Deployment server stand-in listening on 127.0.0.1:{port}. Press Enter to stop.");
            Console.ReadLine();
        }
    }
}
