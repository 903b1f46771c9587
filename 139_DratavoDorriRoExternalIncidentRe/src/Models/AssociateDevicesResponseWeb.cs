using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// <see cref="AssociateDevicesResponseWeb"/> use to hold devices that associated with external incident.
/// </summary>
/// <returns>
/// <see cref="AssociateDevicesResponseWeb"/> that contains Success, AlreadyAssociated, and Failed lists. 
/// </returns>
public record AssociateDevicesResponseWeb
{
    /// <summary>
    /// List of devices that were successfully associated.
    /// </summary>
    public required IEnumerable<string> Success { get; set; }
    
    /// <summary>
    /// List of devices that were already associated.
    /// </summary>
    public required IEnumerable<string> AlreadyAssociated { get; set; }
    
    /// <summary>
    /// List of devices that failed to associate.
    /// </summary>
    public required IEnumerable<string> Failed { get; set; }
}
