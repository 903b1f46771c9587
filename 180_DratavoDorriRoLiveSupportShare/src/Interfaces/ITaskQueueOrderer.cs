/*
 * One awaitable step, WaitTurn, keyed by a message name string.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface ITaskQueueOrderer
    {
        Task WaitTurn(string messageName);
    }
}
