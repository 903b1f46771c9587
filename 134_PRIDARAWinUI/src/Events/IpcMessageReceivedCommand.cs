/*
 * MediatR request carrying a single string payload and returning no result.
 */
using MediatR;

namespace PRIDARA.WinUI.Events
{
    internal record IpcMessageReceivedCommand(string Payload) : IRequest;
}
