/*
 * Create, update and delete event kinds; Create is 0, the default.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

public enum CrudEventType
{
    Create,
    Update,
    Delete
}
