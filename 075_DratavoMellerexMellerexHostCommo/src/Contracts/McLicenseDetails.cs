using Dratavo.Mellerex.Share.Model.Configuration;

namespace Dratavo.Mellerex.Mellerex.Host.Common.Contracts;

/// <summary>
/// McLicenseDetails at transport layer
/// </summary>
public class McLicenseDetails
{
    /// <summary>
    /// Gets or sets the registration code.
    /// </summary>
    public required string? RegCode { get; set; }

    /// <summary>
    /// Gets or sets the installation ID.
    /// </summary>
    public required string InstallationId { get; set; }

    /// <summary>
    /// Converts McLicenseDetails to Domain entity by explicit type casting.
    /// </summary>
    /// <param name="licenseDetails"></param>
    public static explicit operator Dratavo.Mellerex.Share.Model.Configuration.McLicenseDetails(McLicenseDetails licenseDetails)
    {
        return new()
        {
            McRegistrationCode = licenseDetails.RegCode,
            McInstallationId = Guid.Parse(licenseDetails.InstallationId)
        };
    }
}
