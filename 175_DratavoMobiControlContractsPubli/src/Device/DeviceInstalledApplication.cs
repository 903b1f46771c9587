/*
 * Describes one application installed on a device, keyed by DeviceId and ApplicationId, with name,
 * version strings, sizes, status and install time. It carries no serialization attributes, so
 * DataContractSerializer would include all public read/write properties.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    public class DeviceInstalledApplication
    {
        public string DeviceId
        {
            get;
            set;
        }

        public string ApplicationId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string ShortVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable long: null means no size was supplied, which is distinct from 0 bytes.
        /// </summary>
        public long? SizeInBytes
        {
            get;
            set;
        }

        public long? DataSizeInBytes
        {
            get;
            set;
        }

        public InstalledProgramStatus Status
        {
            get;
            set;
        }

        public DateTime? InstalledOn
        {
            get;
            set;
        }
    }
}
