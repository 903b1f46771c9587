/*
 * Notification content: an id, a title, body lines, actions with a default action id, an optional
 * group id and data string, and a scenario.
 */
using SolvaVik.Enums;

namespace SolvaVik.Models;

public class Notification
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string[] Body { get; set; } = [];
    public NotificationAction[] Actions { get; set; } = [];
    public string DefaultActionId { get; set; } = string.Empty;
    public string? GroupId { get; set; }
    public string? Data { get; set; }
    public NotificationScenario Scenario { get; set; }
}
