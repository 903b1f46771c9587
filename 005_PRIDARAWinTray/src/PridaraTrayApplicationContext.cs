using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MediatR;
using PRIDARA.WinTray.Requests;
using PRIDARA.WinTray.Resources;

namespace PRIDARA.WinTray;

/// <summary>
/// The tray icon the program runs under: its menu asks the agent to stop the running find-device
/// actions (stop_actions) or ends the program.
/// </summary>
internal sealed class PridaraTrayApplicationContext : ApplicationContext
{
    private readonly NotifyIcon _trayIcon;
    private readonly SynchronizationContext _uiContext;

    public PridaraTrayApplicationContext(ISender sender)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Stop actions", null, async (_, _) => await sender.Send(new StopActionsRequest()));
        menu.Items.Add("Exit", null, (_, _) => ExitThread());
        // Creating the menu (a control) installs the WinForms context on this thread.
        _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

        var iconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Assets", "dorriro_logo.ico");
        _trayIcon = new NotifyIcon
        {
            Icon = File.Exists(iconPath) ? new Icon(iconPath) : SystemIcons.Application,
            Text = Strings.find_device,
            ContextMenuStrip = menu,
            Visible = true
        };
    }

    /// <summary>Runs an action on the UI thread (pipe messages arrive on pool threads).</summary>
    public void Post(Action action) => _uiContext.Post(_ => action(), null);

    protected override void ExitThreadCore()
    {
        _trayIcon.Visible = false;
        _trayIcon.Dispose();
        base.ExitThreadCore();
    }
}
