/*
 * Six connection checker strategies. Concurrent is 0, the default value.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    public enum ConnectionCheckerType
    {
        Concurrent,
        Distributed,
        Batching,
        BatchingSelect,
        ConcurrentSelect,
        SimpleSelect
    }
}
