/*
 * Contract for showing and dismissing toasts; ExecuteRequest receives each user activation as a
 * NotificationEvent message.
 */
using System;
using SolvaVik.Enums;
using SolvaVik.Models;

namespace SolvaVik.Interfaces;

public interface INotificationHandler
{
    public Action<WebMessageType, object> ExecuteRequest { get; set; }
    void Dismiss(string notificationId);
    void DismissGroup(string groupId);
    void DismissAll();
    void Show(Notification notification);
}
