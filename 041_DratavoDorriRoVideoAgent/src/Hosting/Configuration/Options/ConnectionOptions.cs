namespace Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options;

/// <summary>
///     Connection options to communicate with the internal DorriRo Video server
/// </summary>
public sealed class ConnectionOptions
{
    /// <summary>
    ///     Path to main DorriRo Video Agent connection INI file
    /// </summary>
    public  const string Path = "C:\\ProgramData\\DRATAVO\\DorriRo\\XVA\\config.ini";

    public  const string SectionKey = "Connection";

    /// <summary>
    ///     Known comma comm DorriRo Video primary servers
    /// </summary>
    public string? ServerAddresses { get; init; }

    public string? Token { get; init; }

    public string? ComponentId { get; init; }
}
