namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// Gives the chatbot's settings the security headers need.
    /// </summary>
    public interface IChatbotSettingsProvider
    {
        /// <summary>
        /// Gets the chatbot's base URL, or null or empty when the chatbot is off.
        /// </summary>
        string GetChatbotBaseUrl();
    }
}
