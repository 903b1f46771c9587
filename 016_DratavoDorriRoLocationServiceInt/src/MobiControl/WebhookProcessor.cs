#region Using Directives

using Microsoft.Extensions.Logging;

using Dratavo.MobiControl.Webhooks.Web.Contracts;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

#endregion

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl
{
    /// <summary>
    /// Makes sure one MC connection has a working, correctly configured location webhook for a data
    /// provider, and rebuilds it when it does not.
    /// </summary>
    internal class WebhookProcessor : IWebhookProcessor
    {
        /// <summary>
        /// Existing webhooks are matched against this name. Changing it makes every existing
        /// webhook fail the check, so each one is regenerated on the next run.
        /// </summary>
        internal const string WebhookName = "DevicePositionUpdatesForDorriRoLocationServices";

        private readonly IMobiControlLocationClientFactory _clientFactory;
        private readonly IWebhookDataProviderManager _dataProviderManager;
        private readonly ILogger<WebhookProcessor> _logger;

        public WebhookProcessor(IMobiControlLocationClientFactory clientFactory,
            IWebhookDataProviderManager dataProviderManager,
            ILogger<WebhookProcessor> logger)
        {
            _clientFactory = clientFactory;
            _dataProviderManager = dataProviderManager;
            _logger = logger;
        }

        public async Task ProcessProvider(int mcConnectionId, DataProvider? provider, string mobiControlUrl,
            CancellationToken cancellationToken)
        {
            // A null provider is logged and skipped, and no call is made to MC.
            if (provider == null)
            {
                _logger.LogDebug("Attempted to create a webhook for connection {McConnectionId} with invalid Data Provider details. Skipping...",
                    mcConnectionId);
                return;
            }

            // We have to create a system client because this is all part of registration.
            var client = await _clientFactory.CreateSystemClient(mcConnectionId);

            // Get the existing webhook details from MC by the Data Provider description.
            var webhook = await GetExistingWebhook(client, provider, cancellationToken);

            // First check the existing webhook is already as we want it.
            if (webhook != null
                && string.Equals(webhook.TargetUrl, mobiControlUrl, StringComparison.OrdinalIgnoreCase)
                && webhook != null
                && webhook.Name == WebhookName
                && webhook.MessageFormat == MessageFormat.json
                && webhook.AuthenticationType == AuthenticationType.Basic
                && webhook.Status == WebhookStatus.Active
                // Check the Credential/DataProvider is still working or rebuild it with new credentials;
                && await _dataProviderManager.CheckOrResetCredentialAge(provider, cancellationToken)
                // Finally check the webhook is still responding
                && await client.TestWebhook(ToWebhook(webhook), cancellationToken))
            {
                // We only get here when every check passed. Because && short-circuits, the
                // credential age check and the test call run only after the cheaper field
                // comparisons succeed.
                _logger.LogDebug("Webhook {WebhookId} is still valid. No need to recreate it",
                    webhook.ReferenceId);
                return;
            }

            // Now create the new webhook. Do it as a Basic Credential (Updating existing if provided)
            var newWebhook = await GenerateWebhook(client, provider, mobiControlUrl, webhook?.CredentialReferenceId, cancellationToken);

            // Test this webhook, it should return immediately back to us if we are set up correctly.
            if (newWebhook == null || !await client.TestWebhook(newWebhook, cancellationToken))
            {
                // By this point GenerateWebhook may already have created or updated the credential
                // in MC. Only the webhook save and the provider link are skipped.
                _logger.LogError("Attempted to create webhook for connection {McConnectionId}, but it is not valid.",
                    mcConnectionId);
                return;
            }

            // If updating, Update the existing webhook. Otherwise create a new one.
            var createdWebhook = webhook?.ReferenceId != null
                ? await client.UpdateWebhook(webhook.ReferenceId.ToString(), newWebhook, cancellationToken)
                : await client.CreateWebhook(newWebhook, cancellationToken);

            // Update the Data Provider to link to this new webhook.
            await _dataProviderManager.SetProviderReference(provider, createdWebhook.ReferenceId, cancellationToken);

            _logger.LogDebug("Created or Updated Webhook {WebhookId} in MC", createdWebhook.ReferenceId);
        }

        /// <summary>
        /// This builds just enough of a Webhook to test the existing one. Authentication type and
        /// status are not copied, and the category is always Location.
        /// </summary>
        private static Webhook ToWebhook(WebhookSummary summary)
        {
            return new Webhook
            {
                Category = WebhookCategory.Location,
                CredentialReferenceId = summary.CredentialReferenceId,
                MessageFormat = summary.MessageFormat,
                Name = summary.Name,
                TargetUrl = summary.TargetUrl
            };
        }

        private async Task<WebhookSummary?> GetExistingWebhook(IMobiControlLocationClient client, DataProvider provider, CancellationToken cancellationToken)
        {
            // The provider's Description holds the webhook reference id. If it is blank, no lookup
            // is made, the webhook counts as missing, and a new one is created rather than
            // updated.
            var referenceId = provider.Description;
            var webhook = string.IsNullOrWhiteSpace(referenceId)
                ? null
                : await client.GetWebhook(referenceId, cancellationToken);

            // Logs a null id when no webhook was found or no reference was stored.
            _logger.LogDebug("Existing Webhook {WebhookId} in MC", webhook?.ReferenceId);
            return webhook;
        }

        /// <summary>
        /// Returns null when the provider credential is invalid. The caller then logs an error and
        /// leaves the existing webhook and the provider reference untouched.
        /// </summary>
        private static async Task<Webhook?> GenerateWebhook(IMobiControlLocationClient client, DataProvider provider, string mcUrl, Guid? oldCredentialId, CancellationToken cancellationToken)
        {
            // Use basic authentication with the provider's credential.
            if (!provider.IsProviderCredentialValid(out var providerCredential))
            {
                return null;
            }

            // Each run uses a fresh random credential name. Only the key and secret come from the
            // provider.
            var newCredential = new BasicCredential(
                Guid.NewGuid().ToString(),
                providerCredential.Key,
                providerCredential.Secret);

            // Reusing the old credential id updates that credential in place instead of adding
            // another one on every rebuild.
            var createdCredential = oldCredentialId == null
                ? await client.CreateWebhookCredential(newCredential, cancellationToken)
                : await client.UpdateWebhookCredential(oldCredentialId.Value.ToString(), newCredential, cancellationToken);

            return new Webhook
            {
                Category = WebhookCategory.Location,
                CredentialReferenceId = createdCredential.ReferenceId,
                MessageFormat = MessageFormat.json,
                Name = WebhookName,
                TargetUrl = mcUrl
            };
        }
    }
}
