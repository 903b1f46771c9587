/*
 * Transforms a snapshot using a string-to-string section dictionary, with a settable
 * DisplayOptions property alongside.
 */
using System.Collections.Generic;

using Dratavo.DorriRo.Service.Contracts.Snapshot;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface ISnapshotTransformationProvider
{
    SnapshotDisplayOptions DisplayOptions { get; set; }

    SnapshotModel TransformSnapshot(SnapshotModel snapshot, Dictionary<string, string> sections);
}
