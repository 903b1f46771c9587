/*
 * Holds a 64-byte master key read from an XML document, supplied as a string or read from the
 * database, and derives fixed-length keys from it by chaining HMAC-SHA512 with a purpose name as
 * the starting input. Derived 32-byte keys become EncryptionKey instances, and a 64-byte derived
 * key signs JWTs with HMAC-SHA512. The Host key name skips the master key entirely. Static helpers
 * create persisted machine-scope AES keys in the software key storage provider, find the key's
 * file from its unique name, and rewrite that file's access list.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Collections.Generic;
using System.Security.Claims;
using log4net;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Manages encryption keys.
    /// Keys are stored in database
    /// </summary>
    public class EncryptionManager : IEncryptionManager
    {
        /// <summary>
        /// The constructor accepts only this length, and GenerateNewKeyData always produces it.
        /// </summary>
        private const int MasterKeyLength = 64;

        /// <summary>
        /// Length of the keys derived in GetEncryptionKey; it must stay 32, or the EncryptionKey
        /// constructor will reject them.
        /// </summary>
        private const int CngKeyLength = 32;

        /// <summary>
        /// One HMAC-SHA512 output is 64 bytes, so deriving this key takes exactly one HMAC round.
        /// </summary>
        private const int TokenKeyLength = 64; // for HMAC512

        /// <summary>
        /// Derivation context for the signing key. An EncryptionKeyName member with this same name
        /// would get the first 32 bytes of the token key as its AES key.
        /// </summary>
        private const string TokenKeyName = "TokenSigningKey";

        /// <summary>
        /// XML element names read by ParseXmlKeys and written by CreateXmlStringWithKeys; renaming
        /// either makes stored key data unreadable.
        /// </summary>
        private const string EncryptionManagerKeyDataRoot = "EncryptionManagerKeyData";

        private const string MasterKeyName = "MasterKey";

        /// <summary>
        /// The reference never changes, but ReloadKeysFromDb overwrites its bytes in place, so
        /// later derivations use the new master key.
        /// </summary>
        private readonly byte[] _masterKeyBytes;

        /// <summary>
        /// Factory method to construct EncryptionManager from string
        /// </summary>
        /// <param name="keyData">Encryption keys data in XML format</param>
        public static EncryptionManager CreateFromString(string keyData)
        {
            // Any parse failure arrives as a CryptographicException, and a decoded key that is not
            // 64 bytes is rejected by the constructor.
            var masterKeyBytes = ParseXmlKeys(keyData);
            return new EncryptionManager(masterKeyBytes);
        }

        /// <summary>
        /// Factory method to construct EncryptionManager from database
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        public static EncryptionManager CreateFromDatabase(string connectionString)
        {
            var keysStorage = new DbKeysStorage(connectionString);
            string keyData = keysStorage.ReadKeys();
            var masterKeyBytes = ParseXmlKeys(keyData);
            return new EncryptionManager(masterKeyBytes);
        }

        /// <summary>
        /// Generates new key data
        /// </summary>
        /// <returns>String with new key data</returns>
        public static string GenerateNewKeyData()
        {
            var masterKeyBytes = new byte[MasterKeyLength];
            RandomNumberGenerator.Create().GetBytes(masterKeyBytes);

            // The output uses the same XML layout that ParseXmlKeys reads, so this string can be
            // stored and later passed to CreateFromString.
            return CreateXmlStringWithKeys(masterKeyBytes);
        }

        /// <summary>
        /// Creates specified CNG key container in persisted mode with exportable symmetric AES-256 key
        /// </summary>
        /// <param name="keyContainerName">Name of key container to create</param>
        /// <returns>True if key container was created successfully, false if key container already exists</returns>
        public static bool CreateNewCngKeyContainer(string keyContainerName)
        {
            CngProvider provider = CngProvider.MicrosoftSoftwareKeyStorageProvider;

            // The check uses the same provider and machine scope as creation, so an existing key
            // of that name is left untouched and false is returned.
            if (CngKey.Exists(keyContainerName, provider, CngKeyOpenOptions.MachineKey))
            {
                return false;
            }

            // Default KSP don't support exporting persisted keys, so we'll use Software KSP explicitly
            var keyCreationParameters = new CngKeyCreationParameters
            {
                KeyUsage = CngKeyUsages.Decryption | CngKeyUsages.Signing | CngKeyUsages.KeyAgreement,
                ExportPolicy = CngExportPolicies.AllowPlaintextExport,
                KeyCreationOptions = CngKeyCreationOptions.MachineKey | CngKeyCreationOptions.OverwriteExistingKey,
                Provider = provider
            };

            // Create and persist key
            keyCreationParameters.Parameters.Add(new CngProperty(
                "Length",
                BitConverter.GetBytes(256),
                CngPropertyOptions.Persist));

            // The returned handle is not kept; the key persists under its name in machine scope
            // and is found later through that name.
            CngKey.Create(new CngAlgorithm("AES"), keyContainerName, keyCreationParameters);
            return true;
        }

        /// <summary>
        /// Grants ACL access to the specified key container to specific user or system users (Administrators, SYSTEM, container owner)
        /// </summary>
        /// <param name="keyContainerName">Key container file name</param>
        /// <param name="userName">User name to grant access (optional)</param>
        /// <param name="grantPermissionToSystemAdminsAndOwner">Grant access to Administrators, SYSTEM, container owner</param>
        public static void GrantAccessToLocalCngKey(string keyContainerName, string userName = null, bool grantPermissionToSystemAdminsAndOwner = true)
        {
            // Null comes back both when the key can't be opened and when no candidate folder holds
            // its file.
            string keyFile = GetCngKeyFile(keyContainerName);
            if (string.IsNullOrEmpty(keyFile))
            {
                throw new CryptographicException("Failed to find key container file");
            }

            // Grant permissions to read and delete the key
            var fileInfo = new FileInfo(keyFile);
            // The access list and owner are read because the owner is needed below and the access
            // list is written back at the end.
            FileSecurity keyFileSecurity = fileInfo.GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner);

            var accountsToGrantPermission = new List<IdentityReference>();

            if (!string.IsNullOrEmpty(userName))
            {
                // The account name is resolved to a SID only inside the loop, so an unknown name
                // surfaces there as a CryptographicException.
                accountsToGrantPermission.Add(new NTAccount(userName));
            }

            // Grant Full Access to local admins, local system and owner
            if (grantPermissionToSystemAdminsAndOwner)
            {
                accountsToGrantPermission.Add(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null));
                accountsToGrantPermission.Add(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null));
                accountsToGrantPermission.Add(keyFileSecurity.GetOwner(typeof(SecurityIdentifier)));

                // Turns inheritance from the parent folder back on; the second argument has no
                // effect when the first is false.
                keyFileSecurity.SetAccessRuleProtection(false, false);
            }

            // Explicit deny entries are removed before FullControl is added, because a deny entry
            // for the same account would still block the access being granted.
            foreach (IdentityReference identityReference in accountsToGrantPermission)
            {
                try
                {
                    // Remove old and different deny access rules
                    RemoveAccessControlEntries(
                        keyFileSecurity,
                        identityReference,
                        AccessControlType.Deny);

                    // Grant permission
                    keyFileSecurity.AddAccessRule(new FileSystemAccessRule(
                        identityReference,
                        FileSystemRights.FullControl, AccessControlType.Allow));
                }
                catch (Exception ex)
                {
                    // The message carries the full exception text, including its stack trace, not
                    // only its message.
                    throw new CryptographicException(
                        $"Failed to add or remove access rule for {identityReference.Value}: {ex}");
                }
            }

            try
            {
                // Nothing changes on disk until this call, so a failure in the loop above leaves
                // the file's permissions as they were.
                fileInfo.SetAccessControl(keyFileSecurity);
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Failed to set access control: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates host encryption key
        /// </summary>
        /// <returns>Host encryption key</returns>
        public static IEncryptionKey GetHostEncryptionKey()
        {
            // Each call builds and initializes a new provider; no instance is cached.
            return new HostEncryptionKey();
        }

        /// <summary>
        /// Retrieves available encryption key by enum value
        /// </summary>
        /// <param name="keyName">Key to retrieve</param>
        /// <returns>Encryption key</returns>
        public IEncryptionKey GetEncryptionKey(EncryptionKeyName keyName)
        {
            // Every other name uses the enum member's text as the derivation context, so renaming
            // a member changes its key, and data encrypted earlier can no longer be decrypted.
            if (keyName == EncryptionKeyName.Host)
            {
                return GetHostEncryptionKey();
            }
            else
            {
                return new EncryptionKey(GenerateKeyDataFromMaster(keyName.ToString(), CngKeyLength));
            }
        }

        /// <summary>
        /// Retrieves encryption key for token protection
        /// Key is derived from the encryption master key
        /// </summary>
        /// <returns>Encryption key</returns>
        public byte[] GetTokenKey()
        {
            return GenerateKeyDataFromMaster(TokenKeyName, TokenKeyLength);
        }

        /// <summary>
        /// Updates cached encryption keys from database
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        public void ReloadKeysFromDb(string connectionString)
        {
            var keysStorage = new DbKeysStorage(connectionString);
            string keyData = keysStorage.ReadKeys();

            var masterKeyData = ParseXmlKeys(keyData);
            // Copies into the existing buffer; a parsed key longer than 64 bytes makes CopyTo
            // throw, and the old key then stays in place.
            masterKeyData.CopyTo(_masterKeyBytes, 0);
        }

        /// <summary>
        /// Generates JWT token to authenticate a service account request to DorriRo Discovery Service
        /// </summary>
        /// <param name="claims">Claims to include in the token</param>
        /// <param name="durationSec">Token validity window</param>
        /// <returns></returns>
        public string GenerateXdsToken(IEnumerable<Claim> claims, int durationSec)
        {
            // Set token's validity window
            var currentTime = DateTime.UtcNow;
            // The start of the window is set 20 seconds back so that a receiver whose clock runs
            // slightly behind still accepts the token. Example: durationSec 300 gives a window of
            // 320 seconds.
            var notBefore = currentTime.AddSeconds(-20);
            var notAfter = currentTime.AddSeconds(durationSec);

            // Create token signing key
            // Algorithm must be HmacSha512 because the receiving service uses HMAC512 for signature validation.
            var securityKey = new SymmetricSecurityKey(GetTokenKey());
            // The key is the 64-byte derived token key, so the receiver must hold the same master
            // key or the same derived bytes to check the signature.
            var signingCredentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha512, SecurityAlgorithms.Sha512Digest);

            // Create token descriptor
            var token = new JwtSecurityToken("https://assist-service.example", "Support Request service", claims, notBefore, notAfter, signingCredentials);

            // Serializes the token in compact JWT form: header, payload and signature joined by
            // dots.
            var result = new JwtSecurityTokenHandler().WriteToken(token);
            return result;
        }

        /// <summary>
        /// Generates JWT token to authenticate a service account request to DorriRo Discovery Service
        /// </summary>
        /// <param name="claimType">Single claim's type</param>
        /// <param name="claimValue">Single claim's value</param>
        /// <param name="durationSec">Token validity window</param>
        public string GenerateXdsToken(string claimType, string claimValue, int durationSec)
        {
            var claim = new Claim(claimType, claimValue);

            return GenerateXdsToken(new[] { claim }, durationSec);
        }

        /// <summary>
        /// Private ctor
        /// </summary>
        /// <param name="keyData">Master key data</param>
        private EncryptionManager(byte[] keyData)
        {
            // A null array gives a null length, which also differs from 64, so null and wrong
            // lengths both throw here.
            if (keyData?.Length != MasterKeyLength)
            {
                throw new CryptographicException("Invalid key data");
            }

            // The array is kept, not copied, so the caller's buffer becomes the live master key.
            _masterKeyBytes = keyData;
        }

        /// <summary>
        /// Derives binary key from master key
        /// </summary>
        /// <param name="context">Key derivation context</param>
        /// <param name="length">Binary key length</param>
        /// <returns>Binary key</returns>
        private byte[] GenerateKeyDataFromMaster(string context, int length)
        {
            byte[] result = new byte[length];

            // The implementation is based on HMAC-based Key Derivation Function (RFC 5869)
            using var hmac = new HMACSHA512
            {
                Key = _masterKeyBytes
            };

            // The context text is only the first HMAC input; after that each round hashes the
            // previous output.
            byte[] block = Encoding.UTF8.GetBytes(context);

            int pos = 0;
            while (pos < length)
            {
                // Each round outputs 64 bytes: block1 = HMAC(master, context), block2 =
                // HMAC(master, block1), and so on. Example: length 32 takes the first half of
                // block1, and length 100 takes all of block1 plus 36 bytes of block2.
                block = hmac.ComputeHash(block);
                // Copying stops at the requested length, so keys of different lengths for the same
                // context share a prefix.
                for (int i = 0; i < block.Length && pos < length; ++i, ++pos)
                {
                    result[pos] = block[i];
                }
            }

            return result;
        }

        private static byte[] ParseXmlKeys(string keyData)
        {
            try
            {
                var doc = XDocument.Parse(keyData);
                // A missing element casts to a null string, and FromBase64String then throws; that
                // error and XML errors are wrapped below, with the original kept as the inner
                // exception.
                string elementValue = (string)doc.Root.Element(MasterKeyName);

                byte[] masterKeyBytes = Convert.FromBase64String(elementValue);

                return masterKeyBytes;
            }
            catch (Exception ex)
            {
                throw new CryptographicException("Failed to parse XML string with keys", ex);
            }
        }

        private static string CreateXmlStringWithKeys(byte[] masterKeyBytes)
        {
            var doc = new XDocument();
            var root = new XElement(EncryptionManagerKeyDataRoot);
            doc.Add(root);

            var masterKey = new XElement(MasterKeyName);
            masterKey.Value = Convert.ToBase64String(masterKeyBytes);
            root.Add(masterKey);

            return doc.ToString();
        }

        /// <summary>
        /// Gets the unique name of a key defined by the key container
        /// </summary>
        /// <param name="keyContainerName">The name of the key container</param>
        /// <returns>Key's unique name</returns>
        public static string GetCngKeyUniqueName(string keyContainerName)
        {
            // Any failure, such as a missing key or denied access, becomes null instead of an
            // exception.
            try
            {
                // Do not import CNG key to CSP - we need only key file name
                using (CngKey cngKey = CngKey.Open(keyContainerName, CngProvider.MicrosoftSoftwareKeyStorageProvider, CngKeyOpenOptions.MachineKey))
                {
                    // The unique name is the key's file name on disk, which GetCngKeyFile looks
                    // for in the machine-key folders.
                    return cngKey.UniqueName;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Obtaines a full path to CNG key file from its unique name
        /// </summary>
        /// <param name="keyContainerName">Key container name</param>
        /// <returns>Full path to the container file if exists, otherwise - null</returns>
        private static string GetCngKeyFile(string keyContainerName)
        {
            string uniqueName = GetCngKeyUniqueName(keyContainerName);
            if (string.IsNullOrEmpty(uniqueName))
            {
                return null;
            }

            // The candidate paths are tried in order and the first one that exists wins, which
            // covers the machine-key locations used by different Windows layouts.
            var possibleKeyFileNames = new[] {
                Path.Combine(@"C:\ProgramData\Microsoft\Crypto\RSA\MachineKeys", uniqueName),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Crypto\RSA\MachineKeys", uniqueName),
                Path.Combine(@"C:\ProgramData\Microsoft\Crypto\Keys", uniqueName),
                Path.Combine(Environment.ExpandEnvironmentVariables(@"%SystemDrive%"), @"Documents and Settings\All Users\Application Data\Microsoft\Crypto\RSA\MachineKeys", uniqueName)
            };

            foreach (string possibleKeyFilePath in possibleKeyFileNames)
            {
                if (File.Exists(possibleKeyFilePath))
                {
                    return possibleKeyFilePath;
                }
            }

            return null;
        }

        private static void RemoveAccessControlEntries(FileSecurity keyFileSecurity, IdentityReference identityReference, AccessControlType type)
        {
            // Retrieve all rules for the identity
            AuthorizationRuleCollection rules = keyFileSecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));
            // The account is turned into a SID because the rules were read as SIDs, and the
            // equality test below compares SID values.
            IdentityReference accountRef = identityReference.Translate(typeof(SecurityIdentifier));

            List<FileSystemAccessRule> rulesToRemove = new List<FileSystemAccessRule>();

            // Collect access rules that we need to remove
            for (int i = 0; i < rules.Count; i++)
            {
                AuthorizationRule authorizationRule = rules[i];
                if (authorizationRule?.IdentityReference == accountRef)
                {
                    FileSystemAccessRule accessRule = authorizationRule as FileSystemAccessRule;
                    if (accessRule != null && accessRule.AccessControlType == type)
                    {
                        rulesToRemove.Add(accessRule);
                    }
                }
            }

            // Remove queued rules
            foreach (FileSystemAccessRule currRule in rulesToRemove)
            {
                // Removal runs after collection is complete, so the rule list is not changed while
                // it is being scanned.
                keyFileSecurity.RemoveAccessRule(currRule);
            }
        }
    }
}
