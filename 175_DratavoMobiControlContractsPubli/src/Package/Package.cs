/*
 * Describes a package by its reference id, name, device family and creator. Its version history
 * comes as a count, the latest PackageVersion and the full sequence, which are set independently
 * of each other.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// Represent a package in console
    /// </summary>
    public class Package
    {
        public string ReferenceId { get; set; }

        public string Name { get; set; }

        public PackageDeviceFamily DeviceFamily { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public int TotalVersions { get; set; }

        public PackageVersion LastVersion { get; set; }

        public IEnumerable<PackageVersion> Versions { get; set; }
    }
}
