/*
 * Hands out an AsyncLock per string key and lets callers delete a key's lock.
 */
namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Collections.Concurrent;
    using Dratavo.Mellerex.Share.Utils.TaskHelper;

    public interface IAsyncGranularLock
    {
        AsyncLock GetOrCreateLock(string key);
        void Delete(string key);
    }
}
