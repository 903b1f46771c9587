namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Models
{
    using System;
    using Framework.Client.Models;
    using Framework.SelfHost.Configuration;
    using Framework.Security.Models;
    using SystemManagement.Database.Interface;

    /// <summary>
    /// Extension methods for model to Api models
    /// </summary>
    public static class HostModelExtensions
    {
        /// <summary>
        /// Converts an to <see cref="HostModel"/>.
        /// </summary>
        /// <param name="data"><see cref="HostData"/> to convert.</param>
        /// <param name="servicesConfig">The configuration of all the hosted services</param>
        /// <param name="hostConfig">The configuration of the host itself</param>
        /// <returns><see cref="HostModel"/>.</returns>
        public static HostModel ToModel(this HostData data, ServiceConfigCollection servicesConfig, HostConfig hostConfig)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (servicesConfig == null)
            {
                throw new ArgumentNullException(nameof(servicesConfig));
            }

            if (hostConfig == null)
            {
                throw new ArgumentNullException(nameof(hostConfig));
            }            

            var model = new HostModel
            {
                HostId = data.Id,
                Host = data.Host,
                Port = data.Port,
                CommPort = data.CommPort,
                Path = data.Path,
                Transport = data.Transport,
                LastStartupDate = data.LastStartupDate,
                LastPingDate = data.LastPingDate,
                IsCurrent = data.HostPublicId.Equals(servicesConfig.HostId),
                HostPublicId = data.HostPublicId,
                OverrideValraNixUrl = data.OverrideValraNixUrl,
                Status = (HostStatus)data.Status
            };
            // ActiveUntilDate is derived here, so models built from data always have it computed.
            return model.CalculateHostExpiry(hostConfig);
        }

        /// <summary>
        /// Calculates the host expiry.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="hostConfig">The host configuration</param>
        /// <returns>the updated HostData</returns>
        /// <exception cref="System.ArgumentNullException">Host is null</exception>
        public static HostModel CalculateHostExpiry(this HostModel host, HostConfig hostConfig)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            if (hostConfig == null)
            {
                throw new ArgumentNullException(nameof(hostConfig));
            }

            // Expiry is LastPingDate plus the timeout. For example, a ping at 10:00:00 with
            // ActiveTimeoutInSeconds 300 gives 10:05:00. A host that never pinged gets null.
            host.ActiveUntilDate = host.LastPingDate?.AddSeconds(hostConfig.ActiveTimeoutInSeconds);
            return host;
        }

        /// <summary>
        /// Converts an to <see cref="HostData"/>.
        /// </summary>
        /// <param name="model"><see cref="HostModel"/> to convert.</param>
        /// <returns><see cref="HostData"/>.</returns>
        public static HostData ToData(this HostModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // CommPort is not copied back to the data object, and IsCurrent and ActiveUntilDate
            // are derived values that are not stored.
            return new HostData
            {
                Id = model.HostId,
                Host = model.Host,
                Port = model.Port,
                Path = model.Path,
                Transport = model.Transport,
                LastStartupDate = model.LastStartupDate,
                LastPingDate = model.LastPingDate,
                HostPublicId = model.HostPublicId,
                OverrideValraNixUrl = model.OverrideValraNixUrl,
                Status = (int)model.Status
            };
        }
    }
}
