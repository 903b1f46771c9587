using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using SolvaVik.Models;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Windows.System.Profile;
using Windows.UI.Notifications;
using Windows.Foundation.Metadata;

namespace SolvaVik.Classes;

public class NotificationHandler : INotificationHandler
{
    private readonly ILogger<NotificationHandler> Logger;
    private readonly bool SupportsCustomAudio;
    private const string ASSET_CALL_NOTIFICATION = @"Assets/Audio/CallNotification.mp3";
    private readonly ToastAudio IncomingCallAudio;

    public required Action<WebMessageType, object> ExecuteRequest { get; set; }

    public NotificationHandler(
        ILogger<NotificationHandler> logger
    )
    {
        Logger = logger;
        // Custom audio is assumed outside desktop, and on desktop only when contract version 2 is
        // present.
        SupportsCustomAudio = !string.Equals(AnalyticsInfo.VersionInfo.DeviceFamily, "Windows.Desktop")
            || ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 2); // WindowsVersion_1607
        if (SupportsCustomAudio)
        {
            // Looping audio keeps ringing while an incoming call toast is on screen.
            IncomingCallAudio = new ToastAudio()
            {
                Loop = true,
                Src = new Uri(Path.Combine(System.Windows.Forms.Application.StartupPath, ASSET_CALL_NOTIFICATION))
            };
        }
        else
        {
            Logger.LogWarning("Custom audio is not supported on this device");
        }
        // The toolkit activation event is static, so each handler instance adds one more
        // subscription.
        SubscribeToToastEvents();
    }

    /// <summary>
    /// Displays a notification based on the specified notification scenario and content.
    /// </summary>
    /// <param name="notification">The notification to show. Its scenario, such as an incoming call or a general notification,
    /// determines notification layout and audio behavior.</param>
    public void Show(Notification notification)
    {
        if (notification is null)
        {
            return;
        }

        // Body click argument uses DefaultActionId; buttons carry their own serialized event
        // instead.
        var notificationEvent = new NotificationEvent
        {
            Id = notification.Id,
            Data = notification.Data,
            ActionId = notification.DefaultActionId
        };
        var toast = new ToastContentBuilder()
            .AddText(notification.Title)
            .AddArgument(JsonSerializer.Serialize(notificationEvent));
            
        if (notification.Scenario == NotificationScenario.IncomingCall)
        {
            toast.SetToastScenario(ToastScenario.IncomingCall);
            // Plays only when custom audio is supported; otherwise the call scenario's default
            // sound is left in place.
            AddToastAudio(toast, IncomingCallAudio);
        }

        foreach (var bodyText in notification.Body)
        {
            toast.AddText(bodyText);
        }

        foreach (var action in notification.Actions)
        {
            switch (action.Type)
            {
                case NotificationActionType.Button:
                    // A button whose Id matches "Dismiss" becomes a system dismiss button and
                    // raises no activation.
                    if (action.Id == NotificationEventActionType.Dismiss.ToString())
                    {
                        toast.AddButton(new ToastButtonDismiss(action.Label));
                        continue;
                    }
                    var notificationEventx = new NotificationEvent
                    {
                        Id = notification.Id,
                        ActionId = action.Id,
                        Data = notification.Data,
                        ActionData = action.Data
                    };
                    // InputId places the button next to that input box; the argument is read back
                    // in OnActivated.
                    toast.AddButton(action.InputId, action.Label, ToastActivationType.Foreground, EscapeArgument(JsonSerializer.Serialize(notificationEventx)));
                    break;
                case NotificationActionType.Input:
                    // input box with default text
                    toast.AddInputTextBox(action.Id, action.Label);
                    break;
                default:
                    break;
            }
        }

        toast.Show(t =>
        {
            // Tag is the notification Id so Dismiss can remove it later by that Id.
            t.Tag = notification.Id;
            if (!string.IsNullOrEmpty(notification.GroupId))
            {
                t.Group = notification.GroupId;
            }
        });
    }

    /// <summary>
    /// Dismisses a notification displayed by this application.
    /// </summary>
    public void Dismiss(string notificationId)
    {
        // Blank Ids are ignored rather than passed to the history API.
        if (string.IsNullOrWhiteSpace(notificationId))
        {
            return;
        }

        ToastNotificationManagerCompat.History.Remove(notificationId);
    }

    /// <summary>
    /// Removes all notifications in the specified notification group from the user's notification history.
    /// </summary>
    /// <param name="groupId">The unique identifier of the notification group to remove. Cannot be null, empty, or consist only of white-space
    /// characters.</param>
    public void DismissGroup(string groupId)
    {
        if (string.IsNullOrWhiteSpace(groupId))
        {
            return;
        }

        ToastNotificationManagerCompat.History.RemoveGroup(groupId);
    }

    /// <summary>
    /// Removes all notifications from the Windows Notification Center for the current application.
    /// </summary>
    public void DismissAll()
    {
        ToastNotificationManagerCompat.History.Clear();
    }

    private void SubscribeToToastEvents()
    {
        ToastNotificationManagerCompat.OnActivated += toastArgs =>
        {
            // Arguments are the escaped JSON built in Show; a JSON null literal yields null and is
            // dropped.
            var notificationEvent = JsonSerializer.Deserialize<NotificationEvent>(Uri.UnescapeDataString(toastArgs.Argument));
            if (notificationEvent == null)
            {
                return;
            }
            // Typed text from input boxes is copied in, keyed by input Id.
            notificationEvent.Actions = toastArgs.UserInput.ToDictionary();
            ExecuteRequest(WebMessageType.NotificationEvent, notificationEvent);
        };
    }

    // Same escaping the toolkit applies to argument keys, so every argument decodes alike.
    private static string EscapeArgument(string value)
    {
        return value.Replace("%", "%25").Replace(";", "%3B").Replace("=", "%3D");
    }

    private void AddToastAudio(ToastContentBuilder toast, ToastAudio? audio)
    {
        if (!SupportsCustomAudio || audio == null)
        {
            return;
        }
        toast.AddAudio(audio);
    }
}
