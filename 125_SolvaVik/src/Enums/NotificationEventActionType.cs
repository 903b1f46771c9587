namespace SolvaVik.Enums;

/// <summary>
/// Specifies the types of actions that can be performed in response to a notification event.
/// </summary>
/// <remarks>Use NotificationEventActionType to indicate how an application should respond to a notification,
/// such as dismissing it from view. This enumeration helps distinguish between different user or system actions
/// associated with notifications.</remarks>
public enum NotificationEventActionType
{
    /// <summary>
    /// Its name is compared to action Ids to mark a system dismiss button.
    /// </summary>
    Dismiss
}
