/*
 * Declares an asynchronous contract for reading single flags and the sessions and attachments
 * settings, and for writing the sessions settings back; every member takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
public interface IConfigurationService
{
    Task<bool> GetBoolAsync(string configurationKey, bool defaultValue, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a tuple pairing the sessions model with an emptyConfig flag instead of a nullable
    /// result.
    /// </summary>
    Task<(SessionsConfiguration config, bool emptyConfig)> GetSessionsConfigurationAsync(CancellationToken cancellationToken);

    Task UpdateSessionsConfigurationAsync(SessionsConfiguration configuration, CancellationToken cancellationToken);

    Task<AttachmentsConfiguration> GetAttachmentsConfigurationAsync(CancellationToken cancellationToken);

    Task<bool> RefreshDeviceAttachmentsConfig(CancellationToken cancellationToken);
}
