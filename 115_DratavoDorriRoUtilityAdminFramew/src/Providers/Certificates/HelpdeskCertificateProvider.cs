using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.UserControls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

/// <summary>
/// The certificate bound to the DorriRo HTTPS port. A certificate the user imports, picks or
/// generates is held as a pending change until BindCertificate binds it.
/// </summary>
public class HelpdeskCertificateProvider : IHelpdeskCertificateProvider
{
    private readonly IMutableHelpDeskConfig _config;
    private X509Certificate2 _pendingCertificate;

    public HelpdeskCertificateProvider(IMutableHelpDeskConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _config.SetCertificateProvider(this);
    }

    public X509Certificate2 Certificate => _pendingCertificate ?? GetBoundCertificate();

    public IReadOnlyCollection<Exception> ValidateCertificate(X509Certificate2 certificate) => CertificateValidation.Validate(certificate);

    public string GetFormattedCertificateErrors(IReadOnlyCollection<Exception> errors) => CertificateValidation.Format(errors);

    public bool IsAbleToChangeCertificate() => OperatingSystem.IsWindows();

    /// <summary>
    /// True when a certificate is pending that differs from the one bound to the port, so saving
    /// replaces the bound certificate.
    /// </summary>
    public bool IsConflictCertificate()
    {
        var bound = GetBoundCertificate();
        return _pendingCertificate != null && bound != null && bound.Thumbprint != _pendingCertificate.Thumbprint;
    }

    /// <summary>False when no certificate is bound to the HTTPS port.</summary>
    public bool CheckIfCertificateBound() => GetBoundCertificate() != null;

    public bool GetCertificateFile()
    {
        var dialog = new OpenFileDialog { Filter = "Certificates (*.pfx;*.p12)|*.pfx;*.p12" };
        if (dialog.ShowDialog() != true)
        {
            return false;
        }

        var password = CertificatePasswordWindow.GetCertificatePassword();
        if (password == null)
        {
            return false;
        }

        _pendingCertificate = X509CertificateLoader.LoadPkcs12FromFile(dialog.FileName, password,
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        return true;
    }

    public bool GetCertificateFromCertificateStore()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        var candidates = new X509Certificate2Collection(store.Certificates.Where(c => c.HasPrivateKey).ToArray());
        var selected = X509Certificate2UI.SelectFromCollection(candidates, null, null, X509SelectionFlag.SingleSelection);
        if (selected.Count == 0)
        {
            return false;
        }

        _pendingCertificate = selected[0];
        return true;
    }

    public bool GenerateNewCertificate(ISet<string> fqdns, X509Certificate2 rootCertificate)
    {
        _pendingCertificate = GenerateCertificate(rootCertificate, fqdns, true);
        return true;
    }

    /// <summary>Installs the pending certificate and binds it to the HTTPS port.</summary>
    public bool BindCertificate()
    {
        if (_pendingCertificate == null)
        {
            return true;
        }

        CertificateHelper.InstallCertificate(_pendingCertificate);
        using var bindingManager = new X509CertificateBindingManager();
        bindingManager.SetBinding(_config.HttpsPort, _pendingCertificate);
        return true;
    }

    public bool HasChangedCertificate() => _pendingCertificate != null;

    public void RevokeChange() => _pendingCertificate = null;

    /// <summary>The MobiControl root certificate with its private key, or null.</summary>
    public static X509Certificate2 GetMobiControlRootCertificate(MobiControlCertificateData data)
    {
        if (string.IsNullOrEmpty(data?.CertData))
        {
            return null;
        }

        // PEM text, or base64 DER with a base64 PKCS#8 key.
        if (data.CertData.TrimStart().StartsWith("-----BEGIN", StringComparison.Ordinal))
        {
            return string.IsNullOrEmpty(data.KeyData) ? X509Certificate2.CreateFromPem(data.CertData) : X509Certificate2.CreateFromPem(data.CertData, data.KeyData);
        }

        var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(data.CertData));
        if (string.IsNullOrEmpty(data.KeyData))
        {
            return certificate;
        }

        using var key = System.Security.Cryptography.RSA.Create();
        key.ImportPkcs8PrivateKey(Convert.FromBase64String(data.KeyData), out _);
        return certificate.CopyWithPrivateKey(key);
    }

    public X509Certificate2 GenerateCertificate(X509Certificate2 rootCertificate, IEnumerable<string> hostNames, bool serverAuthentication)
    {
        var hosts = hostNames.ToList();
        return CertificateValidation.Create(hosts.FirstOrDefault() ?? Environment.MachineName, hosts, rootCertificate, serverAuthentication);
    }

    private X509Certificate2 GetBoundCertificate()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        using var bindingManager = new X509CertificateBindingManager();
        return bindingManager.GetBinding(_config.HttpsPort);
    }
}
