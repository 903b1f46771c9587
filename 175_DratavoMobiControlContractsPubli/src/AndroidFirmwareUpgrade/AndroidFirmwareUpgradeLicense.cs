using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareUpgradeLicense
    {
        public string LicenseName { get; set; }

        /// <summary>
        /// Customer ID
        /// Can be found as prefix of License Key
        /// </summary>
        public string CustomerId { get; set; }

        public string LicenseKey { get; set; }

        /// <summary>
        /// After this date any devices with the same license will stop working
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        public int? TotalSeats { get; set; }

        public int? UsedSeats { get; set; }
    }
}
