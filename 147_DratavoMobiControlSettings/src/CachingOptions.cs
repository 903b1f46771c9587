/*
 * Caching choices that callers pass to settings service reads.
 */
namespace Dratavo.MobiControl.Settings
{
    public enum CachingOptions
    {
        None = 0,
        AllowCaching = 1,
        DoNotCache = 2,
        Cache = 3
    }
}
