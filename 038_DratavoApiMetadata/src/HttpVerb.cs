/*
 * Lists HTTP request methods, with Unknown as the zero default.
 */
namespace Dratavo.Api.Metadata
{
    public enum HttpVerb
    {
        Unknown,

        Get,
        Head,
        Post,
        Put,
        Delete,
        Connect,
        Options,
        Trace,
        Patch
    }
}
