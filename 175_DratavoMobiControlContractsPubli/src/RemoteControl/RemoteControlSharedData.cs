/*
 * Session parameters handed to a remote control client: the user, certificate material with
 * separate length fields, the agent version range, permission and attribute integers, timeouts,
 * display and connection options, and the device and session identity.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public class RemoteControlSharedData
    {
        public string UserName { get; set; }

        /// <summary>
        /// Nothing here computes these lengths from the strings, so whoever sets CertificateKey,
        /// Certificate or RootCertificate must set the matching length as well.
        /// </summary>
        public int CertificateKeyLength { get; set; }
        
        public int CertificateLength { get; set; }
        
        public int RootCertificateLength { get; set; }
        
        public string CertificateKey { get; set; }
        
        public string RootCertificate { get; set; }
        
        public string Certificate { get; set; }
        
        public int AgentVersionLow { get; set; }
        
        public int AgentVersionHigh { get; set; }
        
        public int Permissions { get; set; }
        
        public string RemoteControlSecurityToken { get; set; }
        
        /// <summary>
        /// The timeouts are plain ints, and no unit or range is enforced on them here.
        /// </summary>
        public int NoActivityTimeout { get; set; }
        
        public int RemoteControlAttributes { get; set; }
        
        public KeyboardLanguage Language { get; set; }
        
        public CompressionLevel CompressionLevel { get; set; }
        
        public int ConnectionTimeout { get; set; }
        
        public string Company { get; set; }
        
        public bool EnableSSL { get; set; }
        
        public ConnectionSensitivity Sensitivity { get; set; }
        
        public ConnectionMode ConnectionMode { get; set; }
        
        public ConnectionType ConnectionType { get; set; }
        
        /// <summary>
        /// SkinUrl, SkinPath and SkinName are independent strings, and none of them is derived from
        /// another.
        /// </summary>
        public string SkinUrl { get; set; }
        public string SkinPath { get; set; }
        
        public string SkinName { get; set; }
        
        public string Host { get; set; }
        
        public int ConfigurationAttributes { get; set; }

        public string ConnectionName { get; set; }

        public string DeviceName { get; set; }

        public string DeviceId { get; set; }

        public string SessionId { get; set; }

        public string ServiceHost { get; set; }

    }
}
