/*
 * Result of a notification interaction: the notification id, the chosen action id, a string-keyed
 * map of action values, and optional data strings.
 */
namespace SolvaVik.Models;

public class NotificationEvent
{
    public string Id { get; set; } = string.Empty;
    public Dictionary<string, object> Actions { get; set; } = [];
    public string ActionId { get; set; } = string.Empty;
    public string? Data { get; set; }
    public string? ActionData { get; set; }

}
