using System;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Represents the compliance report having the health report properties and the status of compliance
    /// </summary>
    public class DeviceHealthAttestationComplianceReport
    {
        /// <summary>
        /// Represents the type of compliance
        /// </summary>
        public ComplianceType ComplianceType { get; set; }

        /// <summary>
        /// Represents result of the compliance check
        /// </summary>
        public ComplianceStatus ComplianceStatus { get; set; }
        
        /// <summary>
        /// Represents the date of receiving the device health attestation report
        /// </summary>
        public DateTime? ReportDate { get; set; }

        /// <summary>
        /// Represents the health report properties
        /// </summary>
        public IEnumerable<HealthReportProperty> ReportProperties { get; set; }
        
        /// <summary>
        /// Represents the date of last attempt to request for a device health attestation report
        /// </summary>
        public DateTime? LastAttemptDate { get; set; }
        
        /// <summary>
        /// Represents the status of last attempt to request for the device health attestation report
        /// </summary>
        public HealthAttestationStatus LastAttemptHealthAttestationStatus { get; set; }
        
        /// <summary>
        /// Represents the device health attestation compliance status of device
        /// </summary>
        public ComplianceStatus HealthAttestationComplianceStatus { get; set; }
        
        /// <summary>
        /// Determines if the device health attestation compliance policy is applied
        /// </summary>
        public bool IsHealthAttestationCompliancePolicyApplied { get; set; }
    }
}
