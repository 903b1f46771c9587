/*
 * Toast action kinds: Button adds a button, Input adds a text box.
 */
namespace SolvaVik.Enums;

public enum NotificationActionType
{
    Button,
    Input
}
