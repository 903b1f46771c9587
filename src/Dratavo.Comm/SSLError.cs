namespace Dratavo.Comm
{
    /// <summary>
    /// Result of the certificate check made when a link is opened; Success means the peer showed a
    /// certificate that passed every check.
    /// </summary>
    [Flags]
    public enum SSLError
    {
        Success = 0,
        RemoteCertificateNotAvailable = 1,
        RemoteCertificateNameMismatch = 2,
        RemoteCertificateChainErrors = 4,
        NotEncrypted = 8
    }

    /// <summary>
    /// Other name of the no-error value of <see cref="SSLError"/>.
    /// </summary>
    public static class SslCheckErrors
    {
        public const SSLError None = SSLError.Success;
    }
}
