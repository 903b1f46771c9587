/*
 * Checks that the Agent Windows service is installed and that the certificate provider gives a
 * certificate that passes validation. Failures are thrown, not returned. The checks run in order
 * and stop at the first problem: the service is not installed, there is no certificate, or
 * validation finds errors, which are thrown together in one AggregateException. All the work is
 * synchronous, and RunTest returns a task that has already completed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Certificate test for Agent service
    /// </summary>
    public class AgentCertificateTest : BaseTest
    {
        /// <summary>
        /// Supplies both the certificate and its validation. It is set by the constructor and used
        /// for every run.
        /// </summary>
        private readonly IAgentCertificateProvider _certificateProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public AgentCertificateTest(IAgentCertificateProvider certificateProvider)
            : base(LogManager.GetLogger(typeof (AgentCertificateTest)))
        {
            _certificateProvider = certificateProvider;
        }

        /// <summary>
        /// Returns the test description
        /// </summary>
        public override string TestDescription
        {
            get { return "Certificate test for agent service"; }
        }

        /// <summary>
        /// Runs the test for agent certificate
        /// </summary>
        protected override Task RunTest()
        {
            var serviceTest = new WindowsServiceTest(AgentServiceMonitor.AgentServiceName);
            if (!serviceTest.IsInstalled)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Service_Not_Installed));
            }

            var cert = _certificateProvider.Certificate;
            if (cert == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Certificate_Missing));
            }

            // ValidateCertificate returns its problems as a collection of exceptions and does not
            // throw them; a count of zero means the certificate passed.
            var results = _certificateProvider.ValidateCertificate(cert);
            if (results.Count > 0)
            {
                throw new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Agent_Certificate), results);
            }

            // A completed task satisfies the async contract of BaseTest.RunTest without starting
            // any extra work.
            return Task.FromResult(0);
        }
    }
}
