/*
 * Declares the asynchronous lookup for room-wide settings, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations
{
    public interface IRoomSettingsService
    {
        Task<RoomSettings> GetSettings(CancellationToken cancellationToken = default);
    }
}
