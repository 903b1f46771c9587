/*
 * One notification action: its id and type, with an optional label, input id and data.
 */
using SolvaVik.Enums;

namespace SolvaVik.Models;

public class NotificationAction
{
    public string Id { get; set; } = string.Empty;
    public NotificationActionType Type { get; set; }
    public string? Label { get; set; }
    public string? InputId { get; set; }
    public string? Data { get; set; }
}
