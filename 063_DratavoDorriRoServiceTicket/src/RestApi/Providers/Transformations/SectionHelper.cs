using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.RestApi.FieldFormatters;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

/// <summary>
/// Fills snapshot sections with display properties: a template gives the display name and the value translations,
/// a formatter (by key) the text of the value.
/// </summary>
internal class SectionHelper : ISectionHelper
{
    public void AddProperty(SnapshotSection section, string key, JToken value, SnapshotSection? templateSection, Dictionary<string, IFieldFormatter> formatters, SnapshotDisplayOptions displayOptions)
    {
        SnapshotProperty template = null;
        templateSection?.Properties?.TryGetValue(key, out template);
        section.Properties[key] = CreateProperty(key, value, template, formatters, displayOptions);
    }

    public void PopulateSectionRows(JArray sourceArray, SnapshotSection section, string sortByProperty, Dictionary<string, IFieldFormatter> formatters, SnapshotDisplayOptions displayOptions)
    {
        IEnumerable<JObject> rows = sourceArray.OfType<JObject>();
        if (!string.IsNullOrEmpty(sortByProperty))
        {
            rows = rows.OrderBy(row => row[sortByProperty]?.ToString());
        }

        foreach (var row in rows)
        {
            // The section's own properties serve as the template of its rows.
            section.Rows.Add(row.Properties().ToDictionary(
                property => property.Name,
                property => CreateProperty(property.Name, property.Value, section.Properties.GetValueOrDefault(property.Name), formatters, displayOptions)));
        }
    }

    public object? GetTranslatedValue(SnapshotProperty snapshotProperty, object? value)
    {
        // A template property may carry a table of value texts (value -> text); values it does not name stay as they are.
        var text = value?.ToString();
        return text is null ? value : snapshotProperty?.Value switch
        {
            JObject table when table[text] is not null => table[text].ToString(),
            IDictionary<string, string> table when table.TryGetValue(text, out var translated) => translated,
            _ => value,
        };
    }

    public string? SingleOrDefault(Dictionary<string, string> dictionary, string key, string? defaultValue)
    {
        return key is not null && dictionary is not null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
    }

    private SnapshotProperty CreateProperty(string key, JToken value, SnapshotProperty template, Dictionary<string, IFieldFormatter> formatters, SnapshotDisplayOptions displayOptions)
    {
        object plain = value is JValue jValue ? jValue.Value : value;
        object shown = formatters is not null && formatters.TryGetValue(key, out var formatter)
            ? formatter.Format(plain, displayOptions?.TimeZoneOffset ?? 0)
            : plain;
        return new SnapshotProperty
        {
            Key = key,
            DisplayName = template?.DisplayName ?? key,
            Value = GetTranslatedValue(template, shown),
        };
    }
}
