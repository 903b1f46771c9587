namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Access Token for MobiControl private API sessions.
    /// </summary>
    /// <remarks>
    /// This is used to call the MobiControl private API.
    /// </remarks>
    public class McPrivateApiSession
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        public string SessionId { get; set; }
    }
}
