/*
 * JSON shape of the stored license details; McInstallationId stays a string so the reader can trim
 * braces before parsing a Guid.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess
{
    public class McLicenseDetailsData
    {
        public Guid? HdInstallationId { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public string McRegistrationCode { get; set; }
        public string McInstallationId { get; set; }
    }
}
