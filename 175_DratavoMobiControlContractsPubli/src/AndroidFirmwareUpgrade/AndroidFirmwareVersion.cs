/*
 * Describes one firmware version returned by the available-versions query; ReleaseDate is a
 * non-nullable DateTime, so an unset value reads as DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    public class AndroidFirmwareVersion
    {
        public string OsVersion { get; set; }

        public string FirmwareType { get; set; }

        public DateTime ReleaseDate { get; set; }

        public string FirmwareVersion { get; set; }

        public string Description { get; set; }

        public bool IsLatestVersion { get; set; }
    }
}
