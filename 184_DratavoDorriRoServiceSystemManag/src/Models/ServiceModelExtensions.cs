namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Models
{
    using System;
    using Framework.Client.Models;
    using Framework.SelfHost;   

    /// <summary>
    /// Extension methods for model to Api models
    /// </summary>
    public static class ServiceModelExtensions
    {
        /// <summary>
        /// Converts an to <see cref="ServiceModel"/>.
        /// </summary>
        /// <param name="serviceHost"><see cref="IServiceHost"/> to convert.</param>
        /// <returns><see cref="ServiceModel"/>.</returns>
        public static ServiceModel ToModel(this IServiceHost serviceHost)
        {
            if (serviceHost == null)
            {
                throw new ArgumentNullException(nameof(serviceHost));
            }

            // The service name doubles as the ServiceId, and the status enum is sent as its name
            // string.
            return new ServiceModel
            {
                ServiceId = serviceHost.Name,
                ServiceStatus = serviceHost.Status.ToString(),
                ServiceUri = serviceHost.ServiceUri,
                HasPublicApi = serviceHost.HasPublicApi,
            };
        }
    }
}
