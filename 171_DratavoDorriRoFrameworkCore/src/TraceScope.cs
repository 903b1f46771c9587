namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using log4net.Core;

    /// <summary>
    /// Block returned by <see cref="LogExtensions.TraceBegin"/>: writes the closing trace marker when disposed.
    /// </summary>
    internal sealed class TraceScope : IDisposable
    {
        private ILoggerWrapper log;

        public TraceScope(ILoggerWrapper log)
        {
            this.log = log;
        }

        public void Dispose()
        {
            // Written once, even when disposed twice.
            var current = log;
            log = null;
            current?.TraceEnd();
        }
    }
}
