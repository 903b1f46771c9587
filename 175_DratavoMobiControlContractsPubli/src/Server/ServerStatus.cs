/*
 * Server states from Unknown -1 through StartedButNotRegistered 5, then Offline at 100; the
 * default value is Stopped, not Unknown.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public enum ServerStatus
    {
        Unknown = -1,
        Stopped = 0,
        Started,
        Disabled,
        Unlicensed,
        Deleted,
        StartedButNotRegistered,
        Offline = 100
    }
}
