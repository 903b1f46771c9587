/*
 * Sends only the session messages from the supplied session information, not the whole object, as
 * a "find_session_log" message over the connection.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.FindMessages;
using MediatR;

namespace Application.Core.PridaraBus
{
	/// <summary>
	/// Send the session log messages to the FMD.
	/// </summary>
	/// <param name="SessionLogInfo">Supplied session information.</param>
	public record SendSessionLogCommand(FindHuntGetSessInfo SessionLogInfo) : IRequest;

	internal class SendSessionLogCommandHandler : IRequestHandler<SendSessionLogCommand>
	{
		private readonly IPridaraConnection _pipe;

		public SendSessionLogCommandHandler(IPridaraConnection pipe)
		{
			_pipe = pipe;
		}

		public async Task Handle(SendSessionLogCommand request, CancellationToken cancellationToken)
		{
			// SessionLogInfo must not be null, because reading SessionMessages from a null record
			// throws NullReferenceException before anything is written.
			var ipcMessage = new IpcMessage
			{
				Kind = "find_session_log",
				Data = request.SessionLogInfo.SessionMessages
			};

            await _pipe.Write(ipcMessage, cancellationToken);
		}
	}
}
