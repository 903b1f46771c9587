/*
 * Declares the single operation of ending a given call context.
 */
using Dratavo.Mellerex.CallService.Implementation.Model;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces;

public interface ICallContextManager
{
    Task EndCall(CallContextModel call);
}
