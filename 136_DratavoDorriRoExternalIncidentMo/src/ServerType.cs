namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Type of the service provider
/// </summary>
public enum ServerType : byte
{
    /// <summary>
    /// ServiceNow
    /// </summary>
    ServiceNow = 1
}
