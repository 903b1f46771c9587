using System.Security.Cryptography.X509Certificates;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

/// <summary>
/// The location service's COMM and client certificates, named by thumbprint in its settings.
/// </summary>
public class LocationServiceCertificateProvider : ILocationServiceCertificateProvider
{
    private readonly ILocationServiceConfigModel _locationConfig;
    private readonly IHelpDeskConfigModel _helpDeskConfig;

    public LocationServiceCertificateProvider(ILocationServiceConfigModel locationConfig, IHelpDeskConfigModel helpDeskConfig)
    {
        _locationConfig = locationConfig;
        _helpDeskConfig = helpDeskConfig;
    }

    public X509Certificate2 Certificate => CertificateHelper.GetCertificateByThumbprint(_locationConfig?.CertificateThumbprint);

    public X509Certificate2 ClientCertificate => CertificateHelper.GetCertificateByThumbprint(_locationConfig?.ClientCertificateThumbprint);

    public IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate) => CertificateValidation.Validate(certificate);

    public X509Certificate2 GenerateNewCertificate(string subjectName)
    {
        var root = HelpdeskCertificateProvider.GetMobiControlRootCertificate(GetMobiControlCertData());
        return CertificateValidation.Create(subjectName, new[] { _helpDeskConfig.FullyQualifiedDomainName }, root, false);
    }

    public MobiControlCertificateData GetMobiControlCertData()
    {
        var connectionString = _helpDeskConfig.ConnectionStringsConfig.ConnectionStrings["MobiControlDb"].ConnectionString;
        return MobiControlCertificateDataProvider.GetMobiControlRootCertificateData(connectionString);
    }
}
