/*
 * Holds the two flags of an access check; access needs both permission and an enabled feature.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public class AccessControlResult
    {
        public bool HasPermission { get; set; }
        public bool IsFeatureEnabled { get; set; }
        public bool HasAccess => HasPermission && IsFeatureEnabled;
    }
}
