/*
 * Declares ending a call, with an optional id of whoever asked for it to end.
 */
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;

public interface ICallContextManager
{
    Task EndCall(CallContextModel call, Guid? requesterId = null);
}
