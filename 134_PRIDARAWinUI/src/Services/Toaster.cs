/*
 * Shows short Windows toast notifications with the app logo for cooking, check-in, reconnection,
 * missing device config, and saving or uploading logs. Each public method looks up a title and a
 * message by resource key and passes them to SendNotification, which builds and shows the toast.
 * Only SaveLogsSuccess attaches a click handler, which opens Explorer at the saved file or at the
 * Downloads folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CommunityToolkit.WinUI.Notifications;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.UI.Notifications;
using PRIDARA.WinUI.Helpers;

namespace PRIDARA.WinUI.Services;

internal sealed class Toaster(ILogger<Toaster> logger, ResourceManager resource)
{
    /// <summary>
    /// The logo path is resolved next to the executing assembly; if no directory is found, the path
    /// is built from an empty string.
    /// </summary>
    private readonly string _iconPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Resources", "Images", "dorriro_logo.ico");
    private readonly ILogger<Toaster> _logger = logger;
    private readonly ResourceManager _resource = resource;

    /// <summary>
    /// When clicked is given, it runs on the toast's Activated event, which is raised when the user
    /// clicks the toast.
    /// </summary>
    private void SendNotification(string title, string message, TypedEventHandler<ToastNotification, object>? clicked = null)
    {
        ToastContentBuilder builder = new();
        builder.SetToastDuration(ToastDuration.Short);
        builder.AddAppLogoOverride(new Uri(_iconPath));

        // If adding the text fails, the exception message is logged and the toast is still shown,
        // possibly without its text.
        try
        {
            builder.AddText(title, hintMaxLines: 1);
            builder.AddText(message, hintMaxLines: 1);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to build toast for Title: {Title} & Message: {Message} => {Error}", title, message, ex.Message);
        }

        // The callback gets the ToastNotification before it is displayed, so the click handler is
        // attached in time.
        builder.Show(toast =>
        {
            if (clicked is not null)
            {
                toast.Activated += clicked;
            }
        });
    }

    public void ManualCookStart()
    {
        var title = _resource.Get("toast_cook_title");
        var message = _resource.Get("toast_cook_message");
        SendNotification(title, message);
    }

    public void CheckIn()
    {
        var title = _resource.Get("toast_checkin_title");
        var message = _resource.Get("toast_checkin_message");
        SendNotification(title, message);
    }

    public void CommConnect()
    {
        var title = _resource.Get("toast_reconnection_title");
        var message = _resource.Get("toast_reconnection_message");
        SendNotification(title, message);
    }

    public void DeviceConfigMissing()
    {
        var title = _resource.Get("no_device_config_title");
        var message = _resource.Get("no_device_config_message");
        SendNotification(title, message);
    }

    public void SaveLogsSuccess(string args)
    {
        var downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // An existing file is selected in Explorer; any other value, such as a folder or an empty
        // string, falls back to the user's Downloads folder.
        var fullPath = File.Exists(args) ? args : downloadPath;
        // Explorer's /select switch opens the containing folder with the target highlighted; the
        // quotes keep paths with spaces intact.
        void clicked(ToastNotification ntf, object obj) => Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"), " /select,\"" + fullPath + "\" ");

        var title = _resource.Get("toast_download_success_title");
        var message = _resource.Get("toast_downloaded_message");
        SendNotification(title, message, clicked);
    }

    public void SaveLogsFailure()
    {
        var title = _resource.Get("toast_download_fail_title");
        var message = _resource.Get("toast_download_fail_message");
        SendNotification(title, message);
    }

    public void SendLogsSuccess()
    {
        var title = _resource.Get("toast_upload_success_title");
        var message = _resource.Get("toast_upload_success_message");
        SendNotification(title, message);
    }

    public void SendLogsFailure()
    {
        var title = _resource.Get("toast_upload_fail_title");
        var message = _resource.Get("toast_upload_retry_message");
        SendNotification(title, message);
    }

    /// <summary>
    /// Uses the same title as SendLogsFailure but shows the no-internet message.
    /// </summary>
    public void SendLogsFailureNoInternet()
    {
        var title = _resource.Get("toast_upload_fail_title");
        var message = _resource.Get("toast_upload_internet_message");
        SendNotification(title, message);
    }
}
