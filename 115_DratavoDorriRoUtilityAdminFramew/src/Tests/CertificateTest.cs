/*
 * Checks the certificate bound to one port. It asks X509CertificateBindingManager for the binding
 * on Port and fails if there is none; otherwise it passes the certificate to the injected helpdesk
 * certificate provider for validation. A missing binding is thrown as an
 * InvalidOperationException. Validation errors are thrown together in an AggregateException whose
 * message includes the port. The work is synchronous, and RunTest returns a completed task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using log4net;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
    /// <summary>
    /// Certificate test for given port
    /// </summary>
    public class CertificateTest : BaseTest
    {
        /// <summary>
        /// Can be changed through the public Port setter after construction. TestDescription and
        /// RunTest both read the current value, so they always describe and test the same port.
        /// </summary>
        private int _port;
        private readonly IHelpdeskCertificateProvider _certificateProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public CertificateTest(int port, IHelpdeskCertificateProvider certificateProvider)
            : base(LogManager.GetLogger(typeof (CertificateTest)))
        {
            if (certificateProvider == null)
            {
                throw new ArgumentNullException("certificateProvider");
            }

            Port = port;
            CertificateProvider = certificateProvider;
        }

        /// <summary>
        /// Returns the test description
        /// </summary>
        public override string TestDescription
        {
            get { return "Certificate test for port " + Port.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Indicates the port for the test
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Certificate provider for test
        /// </summary>
        private IHelpdeskCertificateProvider CertificateProvider { get; }

        /// <summary>
        /// Runs the test for certificate
        /// </summary>
        protected override Task RunTest()
        {
            X509Certificate2 certificate;
            // The binding manager is disposed right after the lookup; the returned certificate is
            // used outside the using block.
            using (var binder =new X509CertificateBindingManager())
            {
                certificate = binder.GetBinding(Port);
            }

            if (certificate == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Certificate_Missing, Port));
            }

            // Validation returns its problems as exceptions and does not throw them. An empty
            // collection means the certificate is accepted.
            IReadOnlyCollection<Exception> results = CertificateProvider.ValidateCertificate(certificate);
            if (results.Count > 0)
            {
                throw new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Certificate, Port), results);
            }
            
            return Task.FromResult(0);
        }
    }
}
