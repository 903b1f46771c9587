/*
 * Lets a caller await its turn in an order keyed by message name.
 */
namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Threading.Tasks;

    public interface ITaskQueueOrderer
    {
        Task WaitTurn(string messageName);
    }
}
