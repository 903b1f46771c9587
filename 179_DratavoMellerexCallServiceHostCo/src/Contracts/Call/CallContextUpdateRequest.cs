/*
 * Request body that carries only the new status to set on a call.
 */
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.CallService.Host.Common.Contracts.Call
{
    public class CallContextUpdateRequest
    {
        public CallStatus Status { get; set; }
    }
}
