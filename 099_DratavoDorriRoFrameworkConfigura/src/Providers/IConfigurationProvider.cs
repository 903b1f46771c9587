using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using System;
using System.Collections.ObjectModel;

namespace Dratavo.DorriRo.Framework.Configuration.Providers
{
    /// <summary>
    /// Reads and writes typed configuration, scoped by the optional group and user shown here.
    /// </summary>
    public interface IConfigurationProvider
    {
        /// <summary>
        /// Null means no group is selected; group-specific settings then behave as described on the
        /// overloads below.
        /// </summary>
        int? GroupId { get; }

        /// <summary>
        /// Null when no user is attached to this provider.
        /// </summary>
        Guid? UserInfoPublicId { get; }

        /// <summary>
        /// Read the specified configuration from the appropriate storage medium
        /// </summary>
        /// <typeparam name="T">The type of configuration to read</typeparam>
        /// <returns>The configuration requested. An empty instance is created if it doesn't exist.</returns>
        T ReadConfiguration<T>() where T : new();

        /// <summary>
        /// Read the specified configuration from the appropriate storage medium
        /// </summary>
        /// <typeparam name="T">The type of configuration to read</typeparam>
        /// <param name="skipGroupSpecific">If true, group specific settings will be skipped</param>
        /// <returns>The configuration requested. An empty instance is created if it doesn't exist.</returns>
        T ReadConfiguration<T>(bool skipGroupSpecific) where T : new();

        /// <summary>
        /// Update the specified configuration to the appropriate storage medium
        /// </summary>
        /// <typeparam name="T">The type of configuration to update</typeparam>
        /// <param name="configuration">The value of the configuration to update</param>
        T UpdateConfiguration<T>(T configuration) where T : new();

        /// <summary>
        /// Returns the email entries affected by the update, as name and data pairs.
        /// </summary>
        Collection<EmailData> UpdateEmail<T>(T configuration) where T : new();

        /// <summary>
        /// Update the specified configuration to the appropriate storage medium
        /// </summary>
        /// <typeparam name="T">The type of configuration to update</typeparam>
        /// <param name="configuration">The value of the configuration to update</param>
        /// <param name="ignoreGroupSettingsWhenNoGroupId">If true, any settings marked to be group-specific
        /// will not be saved when no GroupId was specified. This override is intended to provide a temporary
        /// work-around for configuration which contains both user-level * group-level information.
        /// i.e. TagConfiguration (user-defined tags are global, tag custom data is group-specific).
        /// This override should be used sparingly and will likely be removed when the IsUserDefinedTagEnabled
        /// setting is moved to the TenantDetails (group-level) configuration.
        /// </param>
        [Obsolete("This method provides a temporary work-around for the situation where the Configuration Type contains both system-level and group-level settings. It should be avoided and will likely be removed when the TagConfiguration.IsUserDefinedTagEnabled setting is made group-specific.")]
        T UpdateConfiguration<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId) where T : new();

        /// <summary>
        /// Deletes ALL configuration information of the configurationType, for the specified GroupId.
        /// </summary>
        /// <param name="configurationType"></param>
        void DeleteConfiguration(Type configurationType);
    }
}
