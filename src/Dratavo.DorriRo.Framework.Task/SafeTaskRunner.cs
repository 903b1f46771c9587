using log4net;

namespace Dratavo.DorriRo.Framework.Task
{
    /// <summary>
    /// Runs work in the background without letting its failure reach the caller: a failure is logged.
    /// </summary>
    public class SafeTaskRunner
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SafeTaskRunner));

        /// <summary>
        /// Starts the work on the thread pool; the returned task completes when it has run, and never faults.
        /// </summary>
        public System.Threading.Tasks.Task RunAsync(Action work)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Log.Error("Background task failed", ex);
                }
            });
        }
    }
}
