using System.Collections.Generic;

namespace Dratavo.MobiControl.Settings
{
    /// <summary>
    /// Read-only contract for settings addressed by a feature and setting name.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// defaultValue is default(T) unless the caller gives one. Callers choose per read whether
        /// to use the cache and whether to decrypt.
        /// </summary>
        T GetSetting<T>(
            string feature,
            string setting,
            CachingOptions cachingOptions = CachingOptions.None,
            ObfuscationOption obfuscationOption = ObfuscationOption.None,
            T defaultValue = default);

        /// <summary>
        /// Returns every stored entry as strings keyed by name. The caching option has the same
        /// meaning as in GetSetting.
        /// </summary>
        Dictionary<string, string> GetAllSettings(CachingOptions cachingOptions = CachingOptions.None);
    }
}
