/*
 * Pairs an account name with its user status; DeviceAppleVppInfo lists these.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class AppleVppAccountInfo
    {
        public string AccountName { get; set; }
        public AppleVppUserStatus UserStatus { get; set; }
    }
}
