namespace Dratavo.Mellerex.Share.Model.Configuration
{
    /// <summary>
    /// Defines the authentication method used for ICE credentials in WebRTC connections.
    /// </summary>
    public enum IceCredentialType
    {
        /// <summary>
        /// Uses a static password for ICE authentication.
        /// </summary>
        password = 0,

        /// <summary>
        /// Uses OAuth-based token authentication for ICE credentials.
        /// </summary>
        oauth
    }
}
