namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// A newly registered API client with the URLs it gets tokens from and calls.
    /// </summary>
    public class ApiClientUpdateableModel : ApiClientModel
    {
        public string TokenUrl { get; set; }

        public string ApiBaseUrl { get; set; }
    }
}
