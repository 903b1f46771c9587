/*
 * Builds a snapshot schema as sections keyed by string, builds one section for a key, and lists
 * missing resources as strings.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using System.Collections.Generic;

using Dratavo.DorriRo.Service.Contracts.Snapshot;

public interface ISnapshotSchemaProvider
{
    Dictionary<string, SnapshotSection> CreateSnapshotSchema();
    SnapshotSection CreateSnapshotSection(string key);
    IEnumerable<string> GetMissingResources();
}
