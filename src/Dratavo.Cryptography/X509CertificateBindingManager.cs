using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// The HTTP.sys SSL certificate bound to a port (all addresses), read and changed through
    /// "netsh http ... sslcert"; Windows only. Bound certificates come from LocalMachine\My.
    /// </summary>
    public sealed class X509CertificateBindingManager : IDisposable
    {
        private const string AppId = "{5f2a8c1e-7b7d-4f0a-9a5e-2d3c4b6a7e81}";

        /// <summary>Null when no certificate is bound to the port.</summary>
        public X509Certificate2 GetBinding(int port)
        {
            var output = Netsh($"http show sslcert ipport=0.0.0.0:{port}", out var exitCode);
            if (exitCode != 0)
            {
                return null;
            }

            var match = Regex.Match(output, @"Certificate Hash\s*:\s*([0-9a-fA-F]+)");
            if (!match.Success)
            {
                return null;
            }

            using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Find(X509FindType.FindByThumbprint, match.Groups[1].Value, false).OfType<X509Certificate2>().FirstOrDefault();
        }

        /// <summary>Replaces whatever is bound to the port with the certificate.</summary>
        public void SetBinding(int port, X509Certificate2 certificate)
        {
            ArgumentNullException.ThrowIfNull(certificate);
            Netsh($"http delete sslcert ipport=0.0.0.0:{port}", out _);
            var output = Netsh($"http add sslcert ipport=0.0.0.0:{port} certhash={certificate.Thumbprint} appid={AppId} certstorename=MY", out var exitCode);
            if (exitCode != 0)
            {
                throw new InvalidOperationException($"Binding the certificate to port {port} failed: {output.Trim()}");
            }
        }

        public void Dispose()
        {
        }

        private static string Netsh(string arguments, out int exitCode)
        {
            using var process = Process.Start(new ProcessStartInfo("netsh", arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
            return output;
        }
    }
}
