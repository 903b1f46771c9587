namespace Dratavo.DorriRo.Service.Account.RestApi.Properties
{
    /// <summary>The account service's messages.</summary>
    internal static class Resources
    {
        internal static string Error_Forbidden => "You are not allowed to do this.";
        internal static string Error_ServiceTargetsCannotBeNegative => "Service targets cannot be negative.";
        internal static string Error_ServiceTargetsTooLarge => "Service targets cannot be more than one year.";
        internal static string Error_UpdateLicenseDetails_NotAuthorized => "Only a system administrator can refresh the licence.";
        internal static string SecretValidator_SecretsNotConfigured => "The client has no valid secret.";
        internal static string SecretValidator_UnsupportedSecretType => "The secret type {0} is not supported.";
    }
}
