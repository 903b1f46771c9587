using Dratavo.DorriRo.LocationService.Framework.Core.Certificates;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm
{
    /// <summary>
    /// Configuration for the Hosting Server Communications.
    /// </summary>
    public record CommConfiguration
    {
        /// <summary>
        /// Default Comm Port used by LocationService
        /// </summary>
        public const int DefaultCommPort = 9450;

        /// <summary>
        /// Minimum value for Publish Frequency
        /// </summary>
        private const int StatusUpdateFrequencySecondsMinValue = 1;

        /// <summary>Minimum value for port</summary>
        internal const int PortsMinValue = 1024;
        /// <summary>Maximum value for port</summary>
        // TCP Ports are 16-BIT (and 0 is reserved)
        internal const int PortsMaxValue = UInt16.MaxValue;

        /// <summary>
        /// Default Communication Server ID
        /// </summary>
        private const int DefaultServerId = 10001;

        /// <summary>
        /// Defaults to 300 seconds when the setting is not configured.
        /// </summary>
        private readonly int _statusUpdateFrequencySeconds = 300;

        /// <summary>
        /// Stays empty when Ports is never set, because the default port is applied only inside the
        /// init accessor.
        /// </summary>
        private readonly int[] _ports = [];

        /// <summary>
        /// Gets or initializes the TCP/IP ports to listen on.
        /// </summary>
        public IReadOnlyList<int> Ports
        {
            get => _ports;
            // Null or empty input becomes the default port 9450; duplicates are removed before the
            // range check from 1024 to 65535.
            init
            {
                var ports = (value ?? [])
                    .DefaultIfEmpty(DefaultCommPort)
                    .Distinct()
                    .ToArray();

                ConfigSettingsValidator.Validate(
                    ports, PortsMinValue, PortsMaxValue
                    , nameof(Ports));

                // Assigned only after validation, so an out of range port leaves the field unset
                // when validation throws.
                _ports = ports;
            }
        }
        /// <summary>
        /// Minimum thread count
        /// </summary>
        public int? MinThreads { get; init; }
        /// <summary>
        /// Maximum thread count
        /// </summary>
        public int? MaxThreads { get; init; }
        /// <summary>
        /// Maximum number of threads that can be started at a time, to reach the desired maximum
        /// </summary>
        public int? MaxBurstThreads { get; init; }
        /// <summary>
        /// Server status pulse rate
        /// </summary>
        public int? PulseInterval { get; init; }
        /// <summary>
        /// Communication Server ID
        /// </summary>
        public int ServerId { get; init; } = DefaultServerId;
        /// <summary>
        /// Status publish frequency
        /// </summary>
        public int StatusUpdateFrequencySeconds
        {
            get => _statusUpdateFrequencySeconds;
            // Values below 1 are rejected by the validator before they are stored.
            init
            {
                ConfigSettingsValidator.Validate(value, minValue: StatusUpdateFrequencySecondsMinValue
                    , settingName: nameof(StatusUpdateFrequencySeconds));

                _statusUpdateFrequencySeconds = value;
            }
        }

        /// <summary>
        /// Gets or initializes the SSL Certificate used to connect with DRATAVO comms.
        /// </summary>
        public CertificateConfiguration? SslCertificate { get; init; }

        /// <summary>
        /// Filter used to validate the certificate of incoming clients.
        /// </summary>
        public CertificateFilter? ClientCertificateFilter { get; init; }
    }
}
