/*
 * Supplies the server certificate check for SOAP channel factories. AddHttpsSupport replaces the
 * factory's SSL certificate authentication with a custom validator. When ignoreCertificateErrors
 * is set, that validator accepts any certificate. Otherwise it builds an X509 chain and throws
 * SecurityException when the chain does not build, which makes the WCF call fail.
 */
using System.IdentityModel.Selectors;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

public sealed partial class SoapClientBuilder : ISoapClientBuilder
{
    private readonly ILogger<SoapClientBuilder> _logger;
    private readonly ILoggerFactory _loggerFactory;

    public SoapClientBuilder(ILogger<SoapClientBuilder> logger, ILoggerFactory loggerFactory)
    {
        _logger = logger;
        _loggerFactory = loggerFactory;
    }

    /// <summary>
    /// Must run on the channel factory before a channel is opened, or the default validation mode
    /// stays in effect.
    /// </summary>
    private static void AddHttpsSupport<T>(ILogger<CustomValidator> customValidatorLogger, ChannelFactory<T> channelFactory, bool ignoreCertificateErrors) where T : class
    {
        channelFactory.Credentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
        {
            CertificateValidationMode = X509CertificateValidationMode.Custom,
            CustomCertificateValidator = new CustomValidator(customValidatorLogger, ignoreCertificateErrors)
        };
    }

    private sealed class CustomValidator : X509CertificateValidator
    {
        private readonly ILogger<CustomValidator> _logger;
        private readonly bool _ignoreCertificateErrors;

        public CustomValidator(ILogger<CustomValidator> logger, bool ignoreCertificateErrors)
        {
            _logger = logger;
            _ignoreCertificateErrors = ignoreCertificateErrors;
        }

        public override void Validate(X509Certificate2 certificate)
        {
            // With the flag set, validation returns at once and Verify never runs, so every server
            // certificate passes with only a debug log.
            if (_ignoreCertificateErrors)
            {
                _logger.LogDebug("Ignoring certificate errors");
                return;
            }

            // Throwing is the only way an X509CertificateValidator can reject a certificate, so a
            // false result from Verify becomes a SecurityException.
            if (!Verify(certificate))
            {
                _logger.LogWarning("Certificate verification failed");
                throw new SecurityException("Certificate verification failed");
            }

            _logger.LogInformation("Certificate verification successful");
        }

        /// <summary>
        /// chain.Build uses the default chain policy, which includes online revocation checks. A
        /// malformed certificate or a platform crypto failure returns false rather than throwing,
        /// so Validate turns both into its single SecurityException.
        /// </summary>
        private bool Verify(X509Certificate2 certificate)
        {
            using X509Chain chain = new();
            try
            {
                return chain.Build(certificate);
            }
            catch (ArgumentException e)
            {
                _logger.LogError(e, "Certificate can't be verified because it is invalid");
                return false;
            }
            catch (CryptographicException e)
            {
                _logger.LogWarning(e, "Problem occurred when verifying certificate");
                return false;
            }
            finally
            {
                // The certificates held by the chain elements are disposed in every outcome,
                // whether Build succeeded, failed or threw, before the using declaration disposes
                // the chain itself.
                foreach (X509ChainElement chainElement in chain.ChainElements)
                {
                    chainElement.Certificate.Dispose();
                }
            }
        }
    }
}
