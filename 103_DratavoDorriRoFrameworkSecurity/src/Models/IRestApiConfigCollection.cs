namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The "restApis" section: one entry per REST API, keyed by name.
    /// </summary>
    public interface IRestApiConfigCollection
    {
        /// <summary>
        /// Returns the entry of the named API, or null when there is none.
        /// </summary>
        IRestApiConfig GetConfig(string name);
    }
}
