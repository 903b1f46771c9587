using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

/// <summary>The DorriRo service's HTTPS certificate, bound to its HTTPS port.</summary>
public interface IHelpdeskCertificateProvider
{
    X509Certificate2 Certificate { get; }
    IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate);
    string GetFormattedCertificateErrors(IReadOnlyCollection<Exception> errors);
    bool IsAbleToChangeCertificate();
    bool IsConflictCertificate();
    bool CheckIfCertificateBound();
    bool GetCertificateFile();
    bool GetCertificateFromCertificateStore();
    bool GenerateNewCertificate(ISet<string> fqdns, X509Certificate2 rootCertificate);
    X509Certificate2 GenerateCertificate(X509Certificate2 rootCertificate, IEnumerable<string> hostNames, bool serverAuthentication);
    bool BindCertificate();
    bool HasChangedCertificate();
    void RevokeChange();
}

/// <summary>The agent service's certificate, named by thumbprint in the agent's config.</summary>
public interface IAgentCertificateProvider
{
    X509Certificate2 Certificate { get; }
    IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate);
    X509Certificate2 GenerateNewCertificate(bool serverAuthentication);
    void ImportCertificateToStore(X509Certificate2 certificate);
}

/// <summary>The location service's COMM certificate and its client certificate.</summary>
public interface ILocationServiceCertificateProvider
{
    X509Certificate2 Certificate { get; }
    X509Certificate2 ClientCertificate { get; }
    IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate);
    X509Certificate2 GenerateNewCertificate(string subjectName);
    Dratavo.DorriRo.Framework.MobiControl.Model.MobiControlCertificateData GetMobiControlCertData();
}
