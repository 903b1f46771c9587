using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.Configuration.Models;

namespace Dratavo.Mellerex.Configuration.Interfaces;
public interface IConfigurationService
{
    Task<bool> GetBoolAsync(string configurationKey, bool defaultValue, CancellationToken cancellationToken);

    Task<SessionsConfiguration> GetSessionsConfigurationAsync(CancellationToken cancellationToken);

    Task UpdateSessionsConfigurationAsync(SessionsConfiguration configuration, CancellationToken cancellationToken);
}
