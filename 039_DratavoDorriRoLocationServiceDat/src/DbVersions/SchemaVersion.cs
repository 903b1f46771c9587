/*
 * Entity for one applied schema script row: its name and when it was applied.
 */
using System;

namespace Dratavo.DorriRo.LocationService.Database.Access.DbVersions;

internal class SchemaVersion
{
    public int Id { get; set; }
    public string ScriptName { get; set; } = string.Empty;
    public DateTime Applied { get; set; }
}
