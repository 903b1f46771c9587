namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Permissions
{
    /// <summary>
    /// This class defines system role permission names and these names relate to permission metadata.
    /// </summary>
    public static class PermissionNamesConstant
    {
        public const string ContactMellerexDevice = "ContactMellerexDevice";
        /// <summary>
        /// Field names differ from their string values. The string is what ties to permission
        /// metadata, so keep the value when renaming a field.
        /// </summary>
        public const string SendMessage = "SendDeviceMessage";
        public const string SspAccess = "LoginSSP";
    }
}
