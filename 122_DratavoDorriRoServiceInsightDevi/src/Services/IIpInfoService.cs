/*
 * Declares IP registrant lookups, single and bulk, both cancellable; bulk results map each IP
 * string to a RegistrantModel that may be null, and GetIpLookups works on a data fragment given
 * its field names.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public interface IIpInfoService
{
    Task<RegistrantModel?> LookupAsync(string ip, CancellationToken ct = default);

    Task<IReadOnlyDictionary<string, RegistrantModel?>> BulkLookupAsync(IEnumerable<string> ips, CancellationToken ct = default);

    Task<string?> GetIpLookups(string dataFragment, string ipField, string nameField, CancellationToken ct = default);
}
