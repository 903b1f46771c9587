/*
 * Declares helpers for filling snapshot sections from JSON: adding one property with an optional
 * template section, filling rows from a JSON array sorted by a property, translating a property
 * value, and reading a dictionary entry with a default value. Formatters and display options pass
 * through to the filling methods.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.RestApi.FieldFormatters;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

internal interface ISectionHelper
{
    void AddProperty(SnapshotSection section, string key, JToken value, SnapshotSection? templateSection, Dictionary<string, IFieldFormatter> formatters, SnapshotDisplayOptions displayOptions);
    void PopulateSectionRows(JArray sourceArray, SnapshotSection section, string sortByProperty, Dictionary<string, IFieldFormatter> formatters, SnapshotDisplayOptions displayOptions);
    object? GetTranslatedValue(SnapshotProperty snapshotProperty, object? value);
    string? SingleOrDefault(Dictionary<string, string> dictionary, string key, string? defaultValue);
}
