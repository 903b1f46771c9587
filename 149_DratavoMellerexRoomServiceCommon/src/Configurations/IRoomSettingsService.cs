using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.RoomService.Common.Configurations
{
    public interface IRoomSettingsService
    {
        Task<RoomSettings> GetSettings(CancellationToken cancellationToken);
    }
}
