/*
 * HTTP verbs by position, GET 0 through HEAD 4; a local enum, separate from the framework's
 * HttpMethod type.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Search
{
    public enum HttpMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        HEAD
    }
}
