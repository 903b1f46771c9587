/*
 * Provides the certificate extractor for Linux. Certificate writes the requested file path to the
 * debug log and then returns null, so callers get no certificate for any path. When no logger is
 * injected, NullLogger discards the message.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;

namespace Dratavo.XTSocket.Linux.Controllers;

internal class LinuxCertificateExtractor : ICertificateExtractor
{
    private readonly ILogger<LinuxCertificateExtractor> logger;

    public LinuxCertificateExtractor(ILogger<LinuxCertificateExtractor>? logger = null)
    {
        this.logger = logger ?? NullLogger<LinuxCertificateExtractor>.Instance;
    }

    public X509Certificate2? Certificate(string filePath)
    {
        logger.LogDebug("Getting certificate of file {FilePath}", filePath);
        return null;
    }
}
