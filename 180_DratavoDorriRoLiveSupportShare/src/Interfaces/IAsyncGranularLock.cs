/*
 * Contract for async locks kept per string key: GetOrCreateLock returns the lock for a key, and
 * Delete removes it.
 */
using Dratavo.DorriRo.LiveSupport.Share.Utils;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IAsyncGranularLock
    {
        Utils.TaskHelper.AsyncLock GetOrCreateLock(string key);
        void Delete(string key);
    }
}
