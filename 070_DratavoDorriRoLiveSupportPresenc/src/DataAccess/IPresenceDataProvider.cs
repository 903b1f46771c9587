using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;

public interface IPresenceDataProvider
{
    /// <summary>
    /// Gets the states of the specified users.
    /// </summary>
    /// <param name="userIds">The IDs of the users whose states are required.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the request.</param>
    Task<IEnumerable<PresenceData>> GetUsersStatesAsync(IEnumerable<Guid> userIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a nullable status, so callers must handle null as well as a value.
    /// </summary>
    Task<PresenceStatus?> UpdateSignalingStateAsync(Guid userId, bool state, CancellationToken cancellationToken = default);
    Task<PresenceStatus?> UpdateCallStateAsync(Guid userId, bool state, CancellationToken cancellationToken = default);
    /// <summary>
    /// Accepts a null status as well as a value.
    /// </summary>
    Task<PresenceStatus?> UpdateStatusAsync(Guid userId, PresenceStatus? status, CancellationToken cancellationToken = default);
}
