/*
 * Checks the location service's certificates. The Windows service must be installed and both the
 * server and client certificates must be present; the validation errors of both certificates are
 * then collected and thrown together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
	public class LocationServiceCertificateTest : BaseTest
	{
		private readonly ILocationServiceCertificateProvider _certificateProvider;

		public LocationServiceCertificateTest(ILocationServiceCertificateProvider certificateProvider)
			: base(log4net.LogManager.GetLogger(typeof(LocationServiceCertificateTest)))
		{
			_certificateProvider = certificateProvider;
		}

		public override string TestDescription => "Certificate test for location service";

		/// <summary>
		/// This method is not async, so its exceptions are thrown directly to the caller of RunTest
		/// instead of being stored in the returned task. The success path returns a completed task.
		/// </summary>
		protected override Task RunTest()
		{
			var locServiceTest = new WindowsServiceTest(LocationServiceMonitor.LocationServiceName);

			if(!locServiceTest.IsInstalled)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Service_Not_Installed));
			}

			var serverCert = _certificateProvider.Certificate;

			if(serverCert == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Certificate_Missing));
			}

			// The server and client certificates use the same missing-certificate message.
			var clientCert = _certificateProvider.ClientCertificate;
			if(clientCert == null)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Certificate_Missing));
			}

			// Both certificates are validated before anything is thrown, so errors from each
			// appear in one aggregate.
			var exceptions = _certificateProvider.ValidateCertificate(serverCert).ToList();

			exceptions.AddRange(_certificateProvider.ValidateCertificate(clientCert));

			if(exceptions.Count > 0)
			{
				throw new AggregateException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Location_Service_Certificate), exceptions);
			}

			return Task.FromResult(0);
		}
	}
}
