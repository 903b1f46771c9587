namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// A web service of a host and whether it runs.
    /// </summary>
    public class ServiceModel
    {
        public string ServiceId { get; set; }

        public string ServiceStatus { get; set; }

        public string ServiceUri { get; set; }

        public bool HasPublicApi { get; set; }
    }
}
