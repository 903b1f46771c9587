using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.RestApi.FieldFormatters;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Shapes a snapshot taken from the device server for display: the selected sections, each under its target key, with
/// dates shown in the viewer's time zone.
/// </summary>
internal class SnapshotTransformationProvider : ISnapshotTransformationProvider
{
    private readonly ISectionHelper _sectionHelper;

    public SnapshotTransformationProvider(ISectionHelper sectionHelper)
    {
        _sectionHelper = sectionHelper;
    }

    public SnapshotDisplayOptions DisplayOptions { get; set; } = new();

    public SnapshotModel TransformSnapshot(SnapshotModel snapshot, Dictionary<string, string> sections)
    {
        var result = new SnapshotModel
        {
            SnapshotId = snapshot.SnapshotId,
            DeviceId = snapshot.DeviceId,
            DeviceName = snapshot.DeviceName,
            McDeviceId = snapshot.McDeviceId,
            McConnectionId = snapshot.McConnectionId,
            Family = snapshot.Family,
            SnapshotDate = snapshot.SnapshotDate,
        };

        // Only the sections named in the dictionary are kept, each under the key it maps to.
        foreach (var (sourceKey, targetKey) in sections)
        {
            if (!snapshot.Sections.TryGetValue(sourceKey, out var source) || source is null)
            {
                continue;
            }

            var target = new SnapshotSection { Key = targetKey, DisplayName = source.DisplayName ?? targetKey };
            var formatters = new Dictionary<string, IFieldFormatter>();
            // The template gives the display names only; the values are the source's.
            var template = new SnapshotSection
            {
                Properties = source.Properties.ToDictionary(p => p.Key, p => new SnapshotProperty { Key = p.Key, DisplayName = p.Value?.DisplayName }),
            };
            foreach (var (key, property) in source.Properties)
            {
                var value = property?.Value is null ? JValue.CreateNull() : JToken.FromObject(property.Value);
                AddDateFormatter(formatters, key, value);
                _sectionHelper.AddProperty(target, key, value, template, formatters, DisplayOptions);
            }

            var rows = new JArray(source.Rows.Select(row => new JObject(row.Select(cell =>
                new JProperty(cell.Key, cell.Value?.Value is null ? JValue.CreateNull() : JToken.FromObject(cell.Value.Value))))));
            foreach (var cell in rows.OfType<JObject>().SelectMany(row => row.Properties()))
            {
                AddDateFormatter(formatters, cell.Name, cell.Value);
            }

            _sectionHelper.PopulateSectionRows(rows, target, null, formatters, DisplayOptions);
            result.Sections[targetKey] = target;
        }

        return result;
    }

    private static void AddDateFormatter(Dictionary<string, IFieldFormatter> formatters, string key, JToken value)
    {
        if (value.Type == JTokenType.Date)
        {
            formatters.TryAdd(key, new DateTimeFieldFormatter());
        }
    }
}
