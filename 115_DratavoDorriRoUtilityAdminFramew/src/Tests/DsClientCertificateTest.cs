/*
 * Checks the deployment-server client certificate in stages: a version gate, reading the
 * certificate from the provider, rejecting a missing or expired one, testing connections with it,
 * and finally warning when expiry is near. Each failure ends the run by throwing, with
 * InvalidOperationException for errors and WarningException for soft results, so the first failing
 * stage hides any later ones. The injected provider is the only shared state, and every stage goes
 * through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tests
{
	public class DsClientCertificateTest : BaseTest
	{
		/// <summary>
		/// Number of days before NotAfter within which a still-valid certificate produces a warning
		/// instead of passing.
		/// </summary>
		private const int ExpirationWarningDays = 7;
		private readonly IDsClientCertificateProvider _dsClientCertificateProvider;

		public DsClientCertificateTest(IDsClientCertificateProvider dsClientCertificateProvider)
			: base(log4net.LogManager.GetLogger(typeof(DsClientCertificateTest)))
		{
			_dsClientCertificateProvider = dsClientCertificateProvider ?? throw new ArgumentNullException(nameof(dsClientCertificateProvider));
		}

		public override string TestDescription => "Certificate test for MobiControl DS client";

		protected override async Task RunTest()
		{
			// When the provider's version check fails, the result is a warning rather than an
			// error, and no certificate is read.
			if (!CheckMobiControlVersion())
			{
				throw new WarningException(Resources.Error_LowMobiControlVersion);
			}

			var cert = default(System.Security.Cryptography.X509Certificates.X509Certificate2);
			try
			{
				cert = await _dsClientCertificateProvider.GetCertificate();
			}
			catch(DsClientCertificateException ex)
			{
				// Provider errors are mapped to resource messages, and any error value other than
				// InvalidCertificateKey is reported as a missing certificate.
				Log.Error("Failed to read certificate from DB", ex);
				var msg = default(string);

				switch(ex.Error)
				{
					case DsClientCertificateException.DsClientCertificateError.CertificateMissing:
						msg = Resources.Error_DsCertificate_Missing;
						break;
					case DsClientCertificateException.DsClientCertificateError.InvalidCertificateKey:
						msg = Resources.Error_DsCertificate_Invalid;
						break;
					default:
						msg = Resources.Error_DsCertificate_Missing;
						break;
				}

				// The catch(Exception) below does not catch this exception, because sibling catch
				// clauses of one try only handle exceptions thrown from the try block.
				throw new InvalidOperationException(msg);

			}
			catch(Exception ex)
			{
				Log.Error("Failed to read certificate from DB", ex);
				throw new InvalidOperationException(Resources.Error_DsCertificate_Missing);
			}

			if(cert == null)
			{
				Log.Error("Failed to read certificate from DB");
				throw new InvalidOperationException(Resources.Error_DsCertificate_Missing);
			}

			var now = DateTime.Now;
			var expirationDate = cert.NotAfter;

			if(expirationDate < now)
			{
				Log.Error("DS certificate is expired");
				throw new InvalidOperationException(Resources.Error_DsCertificate_Expired);
			}

			await CheckDsConnection(cert);

			// This check runs only after the connection test passes. A certificate that expires in
			// 3 days with a broken connection reports the connection error; with a working
			// connection, it reports this warning and its date.
			if(expirationDate < now.AddDays(ExpirationWarningDays))
			{
				Log.Warn($"DS certificate expires on {expirationDate}");

				throw new WarningException(string.Format(Resources.Warning_DsCertificate_Expiring, expirationDate));
			}
		}

		private bool CheckMobiControlVersion()
		{
			return _dsClientCertificateProvider.CheckMobiControlVersion(true);
		}

		/// <summary>
		/// Turns each string returned by TestCertificate into an InvalidOperationException. With
		/// none, it returns normally; with one, it throws that exception as is; with two or more,
		/// it throws them together in an AggregateException.
		/// </summary>
		private async Task CheckDsConnection(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			var invalidCheck = default(IEnumerable<string>);

			try
			{
				invalidCheck = await _dsClientCertificateProvider.TestCertificate(certificate);
			}
			catch(DsClientCertificateException ex)
			{
				var error = ex.Error;

				if(error == DsClientCertificateException.DsClientCertificateError.ConnectionError)
				{
					Log.Error("Failed to get MobiControl connection data", ex);
					throw new InvalidOperationException(Resources.Error_Failed_GetMcConnectionData);
				}

				if(error == DsClientCertificateException.DsClientCertificateError.DsCollectionError)
				{
					Log.Error("Failed to get MobiControl deployment servers", ex);
					throw new InvalidOperationException(Resources.Error_Failed_Get_Ds_Servers);
				}

				// Other provider errors are rethrown unchanged with their stack, and the
				// catch(Exception) below does not see them.
				throw;
			}
			catch(Exception ex)
			{
				// Failures that are not provider errors are logged and rethrown as they are.
				Log.Error("DS connection check failed", ex);
				throw;
			}

			var exceptions = invalidCheck.Select(t => new InvalidOperationException(string.Format(Resources.Error_Failed_Check_Ds_Connection, t))).ToArray();

			if(exceptions.Length == 0)
			{
				return;
			}

			if(exceptions.Length == 1)
			{
				throw exceptions[0];
			}

			throw new AggregateException(exceptions);
		}
	}
}
