using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Core
{
    public static class TaskSafeExtensions
    {
        /// <summary>
        /// Awaits the task without coming back to the caller's synchronization context.
        /// </summary>
        public static ConfiguredTaskAwaitable SafeAsync(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> SafeAsync<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}
