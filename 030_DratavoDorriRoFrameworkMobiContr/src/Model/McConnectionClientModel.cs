namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Represents mc api client model.
    /// </summary>
    public class McConnectionClientModel : McConnectionModel
    {
        /// <summary>
        /// Gets or sets the id fetched from mc api client .
        /// </summary>
        public int McApiClientId { get; set; }
    }
}
