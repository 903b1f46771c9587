namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>SQL Server settings every DorriRo connection string is built from.</summary>
public class DatabaseSettingsModel
{
    public string ServerName { get; set; }
    public bool UseWindowsAuthentication { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public bool UseSingleDatabase { get; set; }
    public string Prefix { get; set; }
}
