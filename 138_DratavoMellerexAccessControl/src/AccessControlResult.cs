namespace Dratavo.Mellerex.AccessControl
{
    public class AccessControlResult
    {
        /// <summary>
        /// Indicates if the user has access to the specified package or not
        /// </summary>
        public bool HasPermission { get; set; }

        /// <summary>
        /// If this flag is not set, none of the users related to the account will have access to the feature, despite having access to the package
        /// </summary>
        public bool IsFeatureEnabled { get; set; }

        /// <summary>
        /// If the user has permission to the given package and the account level flag is on
        /// </summary>
        public bool HasAccess => HasPermission && IsFeatureEnabled;
    }
}
