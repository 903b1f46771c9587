using System;
using System.Diagnostics.CodeAnalysis;
using FluentScheduler;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi
{
    /// <summary>
    /// Represents a scheduler for polling the host.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HostSchedulerRegistry : Registry
    {
        /// <summary>
        /// Creates a scheduler for the specified host provider.
        /// </summary>
        /// <param name="hostProvider">Host provider.</param>
        /// <param name="hostConfig">Host config.</param>
        /// <exception cref="ArgumentNullException"><paramref name="hostProvider"/> or <paramref name="hostConfig"/> is <see langword="null"/>.</exception>
        public HostSchedulerRegistry(IHostProvider hostProvider, HostConfig hostConfig)
        {
            // Both dependencies are checked before scheduling so a null never reaches the ping
            // job.
            HostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
            HostConfig = hostConfig ?? throw new ArgumentNullException(nameof(hostConfig));

            // The first ping runs immediately at scheduler start, then repeats every
            // PingIntervalInSeconds seconds.
            Schedule(hostProvider.Ping)
                .ToRunNow()
                .AndEvery(hostConfig.PingIntervalInSeconds)
                .Seconds();
        }

        /// <summary>
        /// Host provider.
        /// </summary>
        public IHostProvider HostProvider
        {
            get;
        }

        /// <summary>
        /// Host config.
        /// </summary>
        public HostConfig HostConfig
        {
            get;
        }
    }
}
