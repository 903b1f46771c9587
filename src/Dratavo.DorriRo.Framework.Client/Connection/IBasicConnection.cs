namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// A REST client of one of the product's services. Every service client interface derives
    /// from it.
    /// </summary>
    public interface IBasicConnection
    {
        /// <summary>
        /// The connection the client's calls go through.
        /// </summary>
        IConnection Connection { get; }
    }
}
