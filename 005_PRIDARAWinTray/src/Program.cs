using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PRIDARA.WinTray.Services;

namespace PRIDARA.WinTray;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        ApplicationConfiguration.Initialize();

        using var host = Host.CreateDefaultBuilder(args)
            .ConfigureServices(services =>
            {
                services.AddMediatR(c => c.RegisterServicesFromAssembly(typeof(Program).Assembly));
                services.AddSingleton<PridaraTrayApplicationContext>();
                services.AddSingleton<PridaraTrayPipeServer>();
                services.AddSingleton<PRIDARAAppOpener>();
                services.AddSingleton<Toaster>();
                services.AddSingleton<Flasher>();
                services.AddSingleton<WatchlistNotifier>();
            })
            .Build();

        // Built on this (UI) thread, so its synchronization context is the one Flasher posts to.
        var context = host.Services.GetRequiredService<PridaraTrayApplicationContext>();
        var pipe = host.Services.GetRequiredService<PridaraTrayPipeServer>();
        pipe.Start();
        Application.Run(context);
        pipe.Stop();
    }
}
