using MediatR;

namespace Application.Core.PridaraBus
{
    /// <summary>
    /// Notify the FMD that there is, or are, new watchlist profiles to sync with the Smart Hunter app.
    /// </summary>
    public record SendWatchlistProfileCommand : IRequest;
}
