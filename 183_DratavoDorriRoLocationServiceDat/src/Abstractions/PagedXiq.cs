namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.Text.Json.Serialization;

    /// <summary>The paging envelope every XIQ list operation returns.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public abstract class PagedXiq<T>
    {
        [JsonPropertyName("page")]
        public int Page { get; set; }

        [JsonPropertyName("count")]
        public int Count { get; set; }

        [JsonPropertyName("total_pages")]
        public int Total_pages { get; set; }

        [JsonPropertyName("total_count")]
        public long Total_count { get; set; }

        [JsonPropertyName("data")]
        public System.Collections.Generic.ICollection<T> Data { get; set; }
    }

    public class PagedXiqFloor : PagedXiq<XiqFloor> { }

    public class PagedXiqLocationTreeMap : PagedXiq<XiqLocationTreeMap> { }

    public class PagedXiqLocationTreeDevice : PagedXiq<XiqLocationTreeDevice> { }

    public class PagedXiqDevice : PagedXiq<XiqDevice> { }

    public class PagedXiqRadioEntity : PagedXiq<XiqRadioEntity> { }

    public class PagedXiqClient : PagedXiq<XiqClient> { }

    /// <summary>Thrown when the service answers with a status the operation does not expect.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> Headers { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, System.Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + ((response == null) ? "(null)" : response.Substring(0, response.Length >= 512 ? 512 : response.Length)), innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }
    }
}
