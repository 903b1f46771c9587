using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// <see cref="DisassociateDevicesResponseWeb"/> use to hold devices that disassociated from external incident.
/// </summary>
/// <returns>
/// <see cref="DisassociateDevicesResponseWeb"/> that contains Success, AlreadyDisassociated, and Failed lists. 
/// </returns>
public record DisassociateDevicesResponseWeb
{
    /// <summary>
    /// List of devices that were successfully disassociated.
    /// </summary>
    public required IEnumerable<string> Success { get; set; }
    
    /// <summary>
    /// List of devices that were already disassociated.
    /// </summary>
    public required IEnumerable<string> AlreadyDisassociated { get; set; }
    
    /// <summary>
    /// List of devices that failed to disassociate.
    /// </summary>
    public required IEnumerable<string> Failed { get; set; }
}
