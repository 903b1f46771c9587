/*
 * Extends the read service with writing and deleting settings keyed by feature and setting name.
 */
namespace Dratavo.MobiControl.Settings
{
    public interface ISettingsManagementService : ISettingsService
    {
        void SaveSetting<T>(
            string feature,
            string setting,
            T value,
            ObfuscationOption obfuscationOption = ObfuscationOption.None);

        void DeleteSetting(string feature, string setting);
    }
}
