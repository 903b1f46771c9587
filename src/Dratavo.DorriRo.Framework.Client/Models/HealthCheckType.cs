namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// The check types a service's health check endpoint reports (the "types" a caller can ask for).
    /// </summary>
    public static class HealthCheckType
    {
        public const string Api = "api";
        public const string Database = "database";
        public const string EncryptionKey = "enckey";
        public const string Connection = "connection";
        public const string ExternalService = "externalService";
        public const string WindowsService = "windowsService";
    }
}
