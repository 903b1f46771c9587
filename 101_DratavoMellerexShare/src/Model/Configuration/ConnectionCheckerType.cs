/*
 * Connection checker strategies, numbered 0 to 2 in declared order.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public enum ConnectionCheckerType
    {
        Concurrent = 0,
        Distributed,
        Batching,
    }
}
