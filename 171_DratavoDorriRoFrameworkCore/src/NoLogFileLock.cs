namespace Dratavo.DorriRo.Framework.Core
{
    using System.IO;

    using log4net.Appender;
    using log4net.Core;

    /// <summary>
    /// No log file lock utility
    /// </summary>
    public class NoLogFileLock : FileAppender.MinimalLock
    {
        /// <summary>
        /// Acquire the lock on the file
        /// </summary>
        /// <returns>
        /// A stream that is ready to be appended to. Null.
        /// </returns>
        public override Stream AcquireLock()
        {
            // When the appender threshold is Off, no file is opened and log4net receives a null
            // stream.
            return this.CurrentAppender.Threshold != Level.Off ? base.AcquireLock() : null;
        }
    }
}
