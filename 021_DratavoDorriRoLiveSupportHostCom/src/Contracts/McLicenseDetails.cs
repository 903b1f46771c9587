/*
 * Holds a license registration code and installation id as request strings and converts them
 * explicitly into the shared configuration model.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Host.Common.Contracts
{
    public class McLicenseDetails
    {
        public string RegCode { get; set; }
        public string InstallationId { get; set; }

        /// <summary>
        /// Guid.Parse throws when InstallationId is null or not GUID text, so the conversion itself
        /// can fail.
        /// </summary>
        public static explicit operator Share.Model.Configuration.McLicenseDetails(
           McLicenseDetails licenseDetails ) => new Share.Model.Configuration.McLicenseDetails
           {
               McRegistrationCode = licenseDetails.RegCode,
               McInstallationId = Guid.Parse( licenseDetails.InstallationId )
           };
    }
}
