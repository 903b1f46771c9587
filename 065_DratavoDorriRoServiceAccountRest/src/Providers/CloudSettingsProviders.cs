using System;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Service.Contracts;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// The cloud service key and client id set locally, which replace the ones the cloud gives.
    /// </summary>
    public class AzureCredentialsConfigurationOverride
    {
        [ConfigurationSetting("Azure.ServiceKeyOverride")]
        public string AzureServiceKeyOverride { get; set; }

        [ConfigurationSetting("Azure.ClientIdOverride")]
        public string AzureClientIdOverride { get; set; }
    }

    /// <summary>
    /// The cloud service key and client id of the system settings.
    /// </summary>
    public class AzureCredentialsConfiguration
    {
        [ConfigurationSetting("Azure.ServiceKey")]
        public string AzureServiceKey { get; set; }

        [ConfigurationSetting("Azure.ClientId")]
        public string AzureClientId { get; set; }

        [ConfigurationSetting("Chatbot.BaseUrl")]
        public string ChatbotBaseUrl { get; set; }
    }

    /// <summary>
    /// The cloud API key's source: the system settings or the local override.
    /// </summary>
    public interface ICloudApiKeyProvider
    {
    }

    public abstract class CloudSettingsProviderBase
    {
        protected CloudSettingsProviderBase(IConfigurationProvider configurationProvider)
        {
            ConfigurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        }

        protected IConfigurationProvider ConfigurationProvider { get; }

        protected AzureCredentialsConfiguration Settings => ConfigurationProvider.ReadConfiguration<AzureCredentialsConfiguration>();

        protected AzureCredentialsConfigurationOverride Override => ConfigurationProvider.ReadConfiguration<AzureCredentialsConfigurationOverride>();
    }

    public class AzureSettingsProvider : ICloudApiKeyProvider
    {
    }

    public class AzureKeyOverrideSettingsProvider : ICloudApiKeyProvider
    {
    }

    public class AzureAuthOptionsProvider : CloudSettingsProviderBase, ICloudCredentialsProvider
    {
        public AzureAuthOptionsProvider(IConfigurationProvider configurationProvider) : base(configurationProvider) { }

        public Task<string> GetKey(bool forceRefresh) => Task.FromResult(Settings.AzureServiceKey);

        public string GetClientId() => Settings.AzureClientId;
    }

    public class AzureKeyOverrideOptionsProvider : CloudSettingsProviderBase, ICloudCredentialsProvider
    {
        public AzureKeyOverrideOptionsProvider(IConfigurationProvider configurationProvider) : base(configurationProvider) { }

        public Task<string> GetKey(bool forceRefresh) => Task.FromResult(Override.AzureServiceKeyOverride);

        public string GetClientId() => Override.AzureClientIdOverride;
    }

    /// <summary>
    /// Answers the cloud API key from the local override instead of the remote service.
    /// </summary>
    public class LocalAzureApiKeyClient : IAzureApiKeyService
    {
    }

    public class GoogleApiKeyProvider
    {
    }

    public class ChatbotSettingsProvider : CloudSettingsProviderBase, IChatbotSettingsProvider
    {
        public ChatbotSettingsProvider(IConfigurationProvider configurationProvider) : base(configurationProvider) { }

        public string GetChatbotBaseUrl() => Settings.ChatbotBaseUrl;
    }
}
