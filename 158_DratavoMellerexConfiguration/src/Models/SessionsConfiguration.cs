namespace Dratavo.Mellerex.Configuration.Models;
public class SessionsConfiguration
{
    public int SessionRetentionPeriod { get; set; }

    public bool IsChatLogEnabled { get; set; }
}
