namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents where an API key is added to a webhook call.
    /// </summary>
    public enum ApiKeyLocation
    {
        /// <summary>
        /// The API key is added to the request headers.
        /// </summary>
        Header = 1,

        /// <summary>
        /// The API key is added to the query parameters.
        /// </summary>
        QueryParams = 2
    }
}
