/*
 * Short string code naming the find-device profile type.
 */
namespace Ida.Server.Common.Models
{
    static class ProfileTypes
    {
        public const string FindDeviceProfile = "profFD";
    }
}
