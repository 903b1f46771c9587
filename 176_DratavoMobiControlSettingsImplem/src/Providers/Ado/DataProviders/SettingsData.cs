namespace Dratavo.MobiControl.Settings.Implementation.Providers.Ado.DataProviders
{
    /// <summary>
    /// The data used for Settings.
    /// </summary>
    internal class SettingsData
    {
        /// <summary>
        /// Gets or sets name of the setting
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets data of the setting
        /// </summary>
        public string Data { get; set; }
    }
}
