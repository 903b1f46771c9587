/*
 * Checks the host's encryption key against an encrypted value stored in the OAuth config file.
 * GetEncryptedValue reads the EncryptedData element of Config\auth.config under the application
 * base directory. CanDecryptValue reports three states: null when no value could be read, true
 * when the key decrypts it, and false when decryption throws.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.RestApi.Providers;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    public class HostEncryptionKeyHealthCheck : EncryptionKeyHealthCheck
    {
        public HostEncryptionKeyHealthCheck(ConnectionStringSettings namedConnectionString, EncryptionKeyName encryptionKeyName, IEncryptionManager encryptionManager) : base(namedConnectionString, encryptionKeyName, encryptionManager)
        {
        }

        protected override string GetEncryptedValue()
        {
            try
            {
                var filePath = Path.Combine(AppContext.BaseDirectory, "Config\\auth.config");

                var doc = new XmlDocument();
                doc.Load(filePath);
                var encryptedDataElement = doc.DocumentElement.SelectSingleNode("/oAuthConfig/EncryptedData");

                return encryptedDataElement.InnerText;
            }
            catch
            {
                // Any failure gives null instead of an exception, including a missing file,
                // malformed XML or a missing element.
                return null;
            }
        }

        protected override bool? CanDecryptValue()
        {
            var encryptedValue = GetEncryptedValue();
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return null;
            }

            try
            {
                // Only whether decryption throws matters; the decrypted text is discarded.
                EncryptionKey.Decrypt(encryptedValue);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
