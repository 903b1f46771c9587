/*
 * Carries a device's memory and storage figures as available/total pairs for memory, storage,
 * external storage and SD card. Each is a nullable long, so a figure the payload omits stays null
 * rather than zero, and callers must check before computing, say, a used fraction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McDeviceMemory
    {
        [DataMember]
        public long? AvailableExternalStorage { get; set; }

        [DataMember]
        public long? AvailableMemory { get; set; }

        [DataMember]
        public long? AvailableSDCardStorage { get; set; }

        [DataMember]
        public long? AvailableStorage { get; set; }

        [DataMember]
        public long? TotalExternalStorage { get; set; }

        [DataMember]
        public long? TotalMemory { get; set; }

        [DataMember]
        public long? TotalSDCardStorage { get; set; }

        [DataMember]
        public long? TotalStorage { get; set; }
    }
}
