namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents a names for encryption keys used in the system.
    /// </summary>
    public enum EncryptionKeyName
    {
        /// <summary>
        /// The account key.
        /// </summary>
        Account,

        /// <summary>
        /// The E-mail key.
        /// </summary>
        Email,

        /// <summary>
        /// The remote control key.
        /// </summary>
        RemoteControl,

        /// <summary>
        /// The system key.
        /// </summary>
        System,

        /// <summary>
        /// The token key.
        /// </summary>
        Token,

        /// <summary>
        /// The hosting key.
        /// </summary>
        Host,

        /// <summary>
        /// The External Incident key.
        /// </summary>
        ExternalIncident,

        /// <summary>
        /// The default key for settings marked as encrypted.
        /// </summary>
        Default,

        /// <summary>
        /// The AES-256 key for storage folder passwords.
        /// </summary>
        AES256,

        /// <summary>
        /// The AES-GCM-256 key for DS client certificates.
        /// </summary>
        AesGcm256,

        /// <summary>
        /// The analytics service client secret key.
        /// </summary>
        AnalyticsService,

        /// <summary>
        /// The API client secrets key.
        /// </summary>
        ApiClientSecrets,

        /// <summary>
        /// The cached API key.
        /// </summary>
        CachedApiKey,

        /// <summary>
        /// The deprecated key.
        /// </summary>
        Deprecated,

        /// <summary>
        /// The device key.
        /// </summary>
        Device,

        /// <summary>
        /// The DS manager certificate key.
        /// </summary>
        DsManagerCertificateKey,

        /// <summary>
        /// The engineering key.
        /// </summary>
        Engineering,

        /// <summary>
        /// The External Incident secrets key.
        /// </summary>
        ExternalIncidentSecrets,

        /// <summary>
        /// The host key derived from the master key.
        /// </summary>
        HostKey,

        /// <summary>
        /// The host provided key.
        /// </summary>
        HostProvided,

        /// <summary>
        /// The JWT token key.
        /// </summary>
        JwtToken,

        /// <summary>
        /// The MobiControl client secret key.
        /// </summary>
        McClientSecret,

        /// <summary>
        /// The OAuth refresh token key.
        /// </summary>
        OauthRefreshToken,

        /// <summary>
        /// The remote control certificate key.
        /// </summary>
        RcCertificate,

        /// <summary>
        /// The service key.
        /// </summary>
        Service,

        /// <summary>
        /// The session key, version 1.
        /// </summary>
        SessionKeyVersion1,

        /// <summary>
        /// The SMB attachment storage key.
        /// </summary>
        SmbAttachmentStorage,

        /// <summary>
        /// The strings encryption key.
        /// </summary>
        StringsEncryption,

        /// <summary>
        /// The token signing key.
        /// </summary>
        TokenSigning,

        /// <summary>
        /// The tunnel server key.
        /// </summary>
        TunnelServer,

        /// <summary>
        /// The user token key.
        /// </summary>
        UserToken,

        /// <summary>
        /// The web authentication cookie key.
        /// </summary>
        WebAuthCookie
    }
}
