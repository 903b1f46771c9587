/*
 * Runs a list of health check tests one after another, awaiting each before the next starts. A
 * failure does not stop the run; each one is collected. If a failing test is also in
 * EarlyOutTests, the run ends there and the remaining tests are not started. If any test failed,
 * all collected exceptions are thrown together in one AggregateException after the loop; otherwise
 * Run completes normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Aggregates and executes all troubleshooting tests
    /// </summary>
    public class AggregateTest : IHealthCheckTest
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (AggregateTest));
        /// <summary>
        /// Set only by the constructor, which rejects a null or empty array, so Run always has at
        /// least one test.
        /// </summary>
        private IEnumerable<IHealthCheckTest> _tests;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tests">collection of healthcheck tests to run</param>
        public AggregateTest(params IHealthCheckTest[] tests)
        {
            if (tests == null)
            {
                throw new ArgumentNullException("tests");
            }
            if (!tests.Any())
            {
                throw new ArgumentException("Tests array is empty");
            }
            _tests = tests;
        }

        /// <summary>
        /// Tests whose failure stops the execution of the remaining tests.
        /// May be null.
        /// </summary>
        public IEnumerable<IHealthCheckTest> EarlyOutTests { get; set; }

        /// <summary>
        /// Runs the troubleshooting tests
        /// </summary>
        public async Task Run()
        {
            Log.TraceBegin();

            var aggregatedTestExceptions = new List<Exception>();
            // Read once before the loop, so setting the property while tests are being awaited
            // does not change the current run.
            var earlyOutTests = EarlyOutTests;

            foreach (var test in _tests)
            {
                try 
                {
                    Log.Info($"Aggregated test started");
                    await test.Run();
                }
                catch (Exception exception)
                {
                    Log.Error("Health check test failed.", exception);
                    aggregatedTestExceptions.Add(exception);
                    // The failure is recorded before the early-out check, so the test that causes
                    // the early exit is still included in the thrown AggregateException.
                    if (earlyOutTests != null && earlyOutTests.Contains(test))
                    {
                        Log.Info("Early exit from test execution.");
                        break;
                    }
                }
            }

            if (aggregatedTestExceptions.Any())
            {
                Log.Warn("Aggregated test failed. Exception is re-thrown");
                throw new AggregateException(string.Empty, aggregatedTestExceptions);
            }

            Log.TraceEnd();
        }
    }
}
