namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.Core.Cryptography;
    using Dratavo.DorriRo.Framework.RestApi.Properties;

    /// <summary>
    /// Checks an encryption key by decrypting a value stored encrypted with it: healthy when it
    /// decrypts or when no value is stored, unhealthy when it does not decrypt. Subclasses tell
    /// where the value is stored; a connection string given to <see cref="Test"/> is the database
    /// looked in instead of the service's own one.
    /// </summary>
    public abstract class EncryptionKeyHealthCheck : IHealthCheck
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptionKeyHealthCheck"/> class.
        /// </summary>
        /// <param name="namedConnectionString">The service's connection string of the database holding the value.</param>
        /// <param name="encryptionKeyName">Name of the encryption key.</param>
        /// <param name="encryptionManager">The encryption manager.</param>
        protected EncryptionKeyHealthCheck(ConnectionStringSettings namedConnectionString, EncryptionKeyName encryptionKeyName, IEncryptionManager encryptionManager)
        {
            this.NamedConnectionString = namedConnectionString ?? throw new ArgumentNullException(nameof(namedConnectionString));
            this.EncryptionManager = encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager));
            this.EncryptionKeyName = encryptionKeyName;
            this.ConnectionString = namedConnectionString.ConnectionString;
        }

        /// <inheritdoc/>
        public string Type => "enckey";

        /// <summary>
        /// Gets the connection string of the database the current test looks in.
        /// </summary>
        protected string ConnectionString { get; private set; }

        /// <summary>
        /// Gets the name of the checked key.
        /// </summary>
        protected EncryptionKeyName EncryptionKeyName { get; }

        /// <summary>
        /// Gets the checked key.
        /// </summary>
        protected IEncryptionKey EncryptionKey => this.EncryptionManager.GetEncryptionKey(this.EncryptionKeyName);

        private ConnectionStringSettings NamedConnectionString { get; }

        private IEncryptionManager EncryptionManager { get; }

        /// <inheritdoc/>
        public Task<HealthCheckResult> Test(string connectionString)
        {
            this.ConnectionString = string.IsNullOrEmpty(connectionString) ? this.NamedConnectionString.ConnectionString : connectionString;
            return this.PerformHealthCheck();
        }

        /// <summary>
        /// Performs the check.
        /// </summary>
        /// <returns>The result.</returns>
        protected virtual Task<HealthCheckResult> PerformHealthCheck()
        {
            var result = new HealthCheckResult { Type = this.Type, Name = this.EncryptionKeyName.ToString() };
            var canDecrypt = this.CanDecryptValue();
            result.Status = canDecrypt == false ? HealthStatus.Unhealthy : HealthStatus.Healthy;
            result.Message = string.Format(
                CultureInfo.CurrentCulture,
                canDecrypt == null ? Resources.HealthStatus_EncryptionKey_NotChecked : canDecrypt.Value ? Resources.HealthStatus_EncryptionKey_OK : Resources.HealthStatus_EncryptionKey_Error,
                this.EncryptionKeyName);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the stored value encrypted with the key.
        /// </summary>
        /// <returns>The encrypted value; null or empty when none is stored.</returns>
        protected abstract string GetEncryptedValue();

        /// <summary>
        /// Tells whether the key decrypts the stored value.
        /// </summary>
        /// <returns>Null when no value is stored; otherwise whether it decrypts.</returns>
        protected virtual bool? CanDecryptValue()
        {
            var encryptedValue = this.GetEncryptedValue();
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return null;
            }

            try
            {
                this.EncryptionKey.Decrypt(encryptedValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
