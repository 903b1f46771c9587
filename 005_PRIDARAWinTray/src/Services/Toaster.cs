/*
 * Shows Windows toast notifications: localized alerts, plain one-line toasts, and a hunt request
 * whose click opens the agent UI through PRIDARAAppOpener. Text keys are resolved through the
 * Strings resources and fall back to the key itself.
 */
using System.Globalization;
using System.Reflection;
using CommunityToolkit.WinUI.Notifications;
using Microsoft.Extensions.Logging;
using Windows.Foundation;
using Windows.UI.Notifications;
using PRIDARA.WinTray.Models;
using PRIDARA.WinTray.Resources;

namespace PRIDARA.WinTray.Services;

internal sealed class Toaster
{
    private readonly string _iconPath;
    private readonly ILogger<Toaster> _logger;
    private readonly PRIDARAAppOpener _pridaraOpener;

    public Toaster(ILogger<Toaster> logger, PridaraTrayApplicationContext applicationContext, PRIDARAAppOpener pridaraOpener)
    {
        _logger = logger;
        // The logo is expected in an Assets folder beside the running assembly.
        _iconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Assets", "dorriro_logo.ico");
        _pridaraOpener = pridaraOpener;
    }

    private void SendNotification(string title, string message, TypedEventHandler<ToastNotification, object>? clicked = null)
    {
        var toast = new ToastContentBuilder();
        toast.SetToastDuration(ToastDuration.Short);
        toast.AddAppLogoOverride(new Uri(_iconPath));
        // A failure while adding text is only logged; the toast is still shown, possibly with
        // lines missing.
        try
        {
            toast.AddText(title, hintWrap: true, hintMaxLines: 2);
            toast.AddText(message, hintMaxLines: 1);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to build toast for Title: {Title} & Message: {Message} => {Error}", title, message, e.Message);
        }
        // The click handler is attached in the customization callback of Show, before the
        // notification is displayed.
        toast.Show(notification =>
        {
            if (clicked != null)
            {
                notification.Activated += clicked;
            }
        });
    }

    private void SendToast(string message)
    {
        var toast = new ToastContentBuilder();
        toast.SetToastDuration(ToastDuration.Short);
        toast.AddText(message, hintMaxLines: 1);
        toast.Show();
    }

    public void SendNotifyUser(string title, string message)
    {
        // Example: with the keys fd_at_risk_title and fd_at_risk, the title becomes the localized
        // at-risk title followed by " - " and the find_device text.
        SendNotification(GetLocalizedString(title) + " - " + Strings.find_device, GetLocalizedString(message));
    }

    public void SendToastUser(string message)
    {
        SendToast(GetLocalizedString(message));
    }

    public void SendHuntStart(FindDeviceInfo device)
    {
        SendNotification(
            string.Format(Strings.fd_hunt_request, device.DeviceName, device.DeviceId),
            Strings.fd_clickToHunt,
            (_, _) => { _pridaraOpener.Exceute(); });
    }

    private string GetLocalizedString(string key)
    {
        // A missing resource returns the key unchanged, so an unknown key is shown as raw text
        // instead of throwing.
        return Strings.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
    }
}
