/*
 * Holds license details as read from stored JSON, with the installation id kept as text until it
 * is converted to a Guid.
 */
using System;

namespace Dratavo.Mellerex.Share.Settings.DataAccess
{
    public class McLicenseDetailsData
    {
        public Guid? HdInstallationId { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public string? McRegistrationCode { get; set; }
        public string? McInstallationId { get; set; }
    }
}
