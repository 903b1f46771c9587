using System;
using System.Globalization;
using System.Threading.Tasks;
using log4net;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Base class for HealthCheck tests
    /// </summary>
    public abstract class BaseTest : IHealthCheckTest
    {
        private readonly ILog _log;

        protected ILog Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Each test will provide its description string
        /// </summary>
        public abstract string TestDescription { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log">log object to send messages to</param>
        protected BaseTest(ILog log)
        {
            // Every derived test logs through this logger, so it must not be null.
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            
            _log = log;
        }

        /// <summary>
        /// Runs the HealthCheck
        /// </summary>
        public async Task Run()
        {
            // Logs the description before the derived test runs, so a failure in the log follows
            // the test that caused it.
            Log.InfoFormat(CultureInfo.InvariantCulture,"Test is started. Test description: {0}", TestDescription);
            await RunTest();
        }

        /// <summary>
        /// Method has to be overrided and specific HealthCheck algorithm has to be implemented
        /// </summary>
        protected abstract Task RunTest();
    }
}
