/*
 * Two sync states, with Unconfigured the fallback when a stored value can't be read.
 */
namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Model
{
    internal enum TorreRelSyncState
    {
        Unconfigured,
        Configured
    }
}
