/*
 * Mutable settings model pairing a session retention period with the chat log switch.
 */
namespace Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
public class SessionsConfiguration
{
    public int SessionRetentionPeriod { get; set; }

    public bool IsChatLogEnabled { get; set; }
}
