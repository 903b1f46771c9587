/*
 * Orders how freely comm debugging is allowed, from not at all to always.
 */
namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public enum CommDebugLevel
    {
        NotAllowed = 0,
        AllowedOnVerifiedConnections = 1,
        Allowed = 2
    }
}
