/*
 * Reads the stored last session data from the key-value store and returns its ExpireTime, falling
 * back to 0 when nothing is stored or the JSON fails to deserialize.
 */
using Application.Core.PridaraBus.Models;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Application.Abstractions;
using Application.Features.FMD;
using System.Text.Json;

namespace Application.Core.PridaraBus;

internal record GetSessionTimeOutCommand : IRequest<long>;

internal class GetSessionTimeOutCommandHandler(IKeyValueStore keyValueStore) : IRequestHandler<GetSessionTimeOutCommand, long>
{
	private readonly IKeyValueStore _keyValueStore = keyValueStore;

	public async Task<long> Handle(GetSessionTimeOutCommand request, CancellationToken cancellationToken)
	{
		var data = await _keyValueStore.Get("last_session_data", cancellationToken);
		if(data is null)
			return 0;

		try
		{
			var result = JsonSerializer.Deserialize<SessionData>(data);
			// A JSON literal null deserializes to null, so a fresh SessionData is used here
			// instead of throwing.
			return (result ?? new()).ExpireTime;
		}
		catch
		{
			return 0;
		}
	}
}
