namespace Dratavo.DorriRo.Framework.Security.Extensions
{
    /// <summary>
    /// Logging category of outgoing internal requests; <see cref="HttpResponseMessageExtensions"/>
    /// logs responses under this type.
    /// </summary>
    public static class HttpClientExtensions
    {
    }
}
