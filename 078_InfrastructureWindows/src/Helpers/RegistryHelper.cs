/*
 * Enumerates registry keys under the 64-bit local machine hive and under every user hive, and maps
 * an installer product code to its upgrade code. Under UpgradeCodes, GUIDs are stored in a packed
 * form: each block of hex digits is reversed in place. Reverse undoes its own work, so one pattern
 * both packs and unpacks. The enumerations are lazy, and callers own the keys they yield.
 */
using Microsoft.Win32;

namespace Infrastructure.Windows.Helpers
{
    public class RegistryHelper
    {
        /// <summary>
        /// Block lengths of the 32 hex digits: 8, 4 and 4, then eight pairs.
        /// </summary>
        private static readonly int[] GuidRegistryFormatPattern = [ 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2];


        private const string UPGRADE_CODE_REGISTRY_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";

        public IEnumerable<RegistryKey> ExpandKeys(List<string> keys)
        {
            // Keys from the local machine hive are yielded before those from user hives. Subkeys
            // that do not exist are skipped through OfType.
            foreach (var key in ExpandLocalMachine(keys))
            {
                yield return key;
            }
            foreach (var key in ExpandUsers(keys))
            {
                yield return key;
            }
        }
        private static IEnumerable<RegistryKey> ExpandLocalMachine(List<string> keys)
        {
            using RegistryKey local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

            foreach (RegistryKey key in keys.Select(subKeyName => local.OpenSubKey(subKeyName)).OfType<RegistryKey>())
            {
                yield return key;
            }
        }
        private static IEnumerable<RegistryKey> ExpandUsers(List<string> keys)
        {
            using RegistryKey user = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
            foreach (var subKey in user.GetSubKeyNames())
            {
                // Each user hive key is disposed after its own matching subkeys have been yielded.
                using var userKey = user.OpenSubKey(subKey);

                if (userKey is null)
                {
                    continue;
                }

                foreach (RegistryKey key in keys.Select(subKeyName => userKey.OpenSubKey(subKeyName)).OfType<RegistryKey>())
                {
                    yield return key;
                }
            }
            
        }

        public static string? GetUpgradeCode(Guid productCode)
        {
            // Value names are searched for the packed product code, so the code is converted
            // before the loop.
            string productCodeSearchString = ConvertToRegistryFormat(productCode);
            using RegistryKey local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using RegistryKey? upgradeCodesRegistryKey = local.OpenSubKey(UPGRADE_CODE_REGISTRY_KEY);
            if (upgradeCodesRegistryKey is null)
            {
                return null;
            }
            foreach (string upgradeCodeName in upgradeCodesRegistryKey.GetSubKeyNames())
            {
                using var registryKey = upgradeCodesRegistryKey.OpenSubKey(upgradeCodeName);

                if (registryKey is null)
                {
                    continue;
                }

                var valueNames = registryKey.GetValueNames();

                if (valueNames.Any(s => s.Contains(productCodeSearchString, StringComparison.OrdinalIgnoreCase)))
                {
                    // The upgrade code is the last segment of the matching subkey's full path.
                    // When that segment is not 32 characters, the Guid.Empty result comes back as
                    // null.
                    Guid upgradeCode = ConvertFromRegistryFormat(registryKey.Name.Split('\\').LastOrDefault());
                    // A match returns right away in Guid's default hyphenated lowercase form;
                    // later subkeys are not checked.
                    return upgradeCode == Guid.Empty ? null : upgradeCode.ToString();
                }
            }
            return null;
        }

        private static string ConvertToRegistryFormat(Guid productCode) =>
            Reverse(productCode, GuidRegistryFormatPattern);

        private static Guid ConvertFromRegistryFormat(string? upgradeCode)
        {
            if (upgradeCode is null || upgradeCode.Length != 32)
            {
                return Guid.Empty;
            }

            upgradeCode = Reverse(upgradeCode, GuidRegistryFormatPattern);
            // Guid.Parse accepts the 32 unhyphenated digits, and throws if any of them is not hex.
            return Guid.Parse(upgradeCode);
        }

        /// <summary>
        /// For example, 12345678-90ab-cdef-1234-56789abcdef0 becomes
        /// 87654321ba09fedc21436587a9cbed0f. Applying it again gives back the original digits
        /// without hyphens.
        /// </summary>
        private static string Reverse(object value, params int[] pattern)
        {
            var input = value.ToString()?.Replace("-", "");
            var result = new System.Text.StringBuilder();
            var offset = 0;
            foreach (var block in pattern)
            {
                result.Append(input?.Substring(offset, block).Reverse().ToArray());
                offset += block;
            }

            return result.ToString();
        }
        /// <summary>
        /// Uses the process's default registry view, not the explicit 64-bit view used above.
        /// </summary>
        public RegistryKey? GetSubKey(string key) => Registry.LocalMachine.OpenSubKey(key);
    }
}
