using System;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents an API key credential for authentication.
    /// </summary>
    public sealed class ApiKeyCredential : WebhookCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiKeyCredential"/> class.
        /// </summary>
        /// <param name="name">The credential name.</param>
        /// <param name="key">The API key name.</param>
        /// <param name="value">The API key value.</param>
        /// <param name="addTo">Indicates where to add the API key (header or query parameters).</param>
        public ApiKeyCredential(string name, string key, string value, ApiKeyLocation addTo) : base(AuthenticationType.ApiKey, name)
        {
            // Null is rejected for both the key name and the value, while an empty string is
            // accepted. The location is stored as given, so a value outside Header and QueryParams
            // is not caught here. The base constructor runs first, so a null name throws before
            // the key is checked.
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Value = value ?? throw new ArgumentNullException(nameof(value));
            AddTo = addTo;
        }

        /// <summary>
        /// The API key name.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The API key value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Indicates where to add the API key (header or query parameters).
        /// </summary>
        public ApiKeyLocation AddTo { get; }
    }
}
