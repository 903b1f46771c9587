namespace Dratavo.DorriRo.Framework.Configuration
{
    /// <summary>
    /// The numeric values may be stored or compared, so keep them fixed.
    /// </summary>
    public enum UserAccessTypes
    {
        Global = 0,
        User = 1,
        Anonymous = 2,
        UserWithFallback = 3,

        /// <summary>
        /// The default of <see cref="ConfigurationSettingAttribute.UserAccessSetting"/>: a setting
        /// that is neither user-specific nor user-accessible, so it shares the zero value.
        /// </summary>
        None = 0,
        ReadOnly = 4,
        Edit = 5,
        FullAccess = 6,
        UserSpecific = 7,
        UserSpecificGroupOverride = 8
    }
}
