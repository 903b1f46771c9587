/*
 * Database operation kinds; AddNew aliases Create, so both equal 1.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

public enum DbOperationType
{
    None = 0,
    Create = 1,
    Update = 2,
    Delete = 3,
    AddNew = Create
}
