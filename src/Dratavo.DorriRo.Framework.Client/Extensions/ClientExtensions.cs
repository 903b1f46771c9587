namespace Dratavo.DorriRo.Framework.Client.Extensions
{
    /// <summary>
    /// The namespace of the client extensions. The files that import it (the workflow tasks) call
    /// none of its members, so it holds none.
    /// </summary>
    public static class ClientExtensions
    {
    }
}
