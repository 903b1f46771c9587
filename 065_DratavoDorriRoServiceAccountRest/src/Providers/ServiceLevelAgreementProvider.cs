using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Service.Account.RestApi.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// The service level agreement, read and written through the settings of the group the request
    /// names in its "hd-group-id" header (the setting is not marked as a group setting, so the groups
    /// share it). The settings hold the current agreement only, so every date reads it.
    /// </summary>
    public sealed class ServiceLevelAgreementProvider : IServiceLevelAgreementProvider
    {
        private readonly ISettingsDataProvider m_settings;
        private readonly IHttpContextAccessor m_httpContextAccessor;

        public ServiceLevelAgreementProvider(ISettingsDataProvider settings, IHttpContextAccessor httpContextAccessor)
        {
            m_settings = settings ?? throw new ArgumentNullException(nameof(settings));
            m_httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        private IConfigurationProvider GroupSettings
            => new DefaultConfigurationProvider(m_settings, null,
                int.Parse(m_httpContextAccessor.HttpContext.Request.Headers["hd-group-id"].First(), CultureInfo.InvariantCulture), null);

        public Task<ServiceLevelAgreementConfig> GetConfigAsync(DateTime? queryDate)
            => Task.FromResult(GroupSettings.ReadConfiguration<ServiceLevelAgreementConfig>());

        public Task<ServiceLevelAgreementConfig> UpdateConfigAsync(ServiceLevelAgreementConfig config)
            => Task.FromResult(GroupSettings.UpdateConfiguration(config));
    }
}
