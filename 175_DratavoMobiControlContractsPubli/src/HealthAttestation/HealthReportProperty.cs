namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Represents the value and compliance status of a health report property
    /// </summary>
    public class HealthReportProperty
    {
        /// <summary>
        /// Represents the type of the health report property
        /// </summary>
        public HealthReportPropertyType PropertyType { get; set; }

        /// <summary>
        /// Represents the name of the property
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Represents the value of the property
        /// </summary>
        public string Value { get; set; }
        
        /// <summary>
        /// Represents overall compliance status of the property
        /// </summary>
        public ComplianceStatus ComplianceStatus { get; set; }
        
        /// <summary>
        /// Represents the status of the Health Attestation response
        /// </summary>
        public HealthPropertyStatus Status { get; set; }
        
        /// <summary>
        /// Determines if the compliance policy is applied
        /// </summary>
        public bool IsCompliancePolicyApplied { get; set; }
    }
}
