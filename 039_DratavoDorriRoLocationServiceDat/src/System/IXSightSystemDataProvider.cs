/*
 * Declares an internal lookup that returns a system setting string by name.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.System;

internal interface IXSightSystemDataProvider
{
    string GetSystemSetting(string name, bool decrypt);
}
