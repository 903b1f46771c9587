/*
 * Creates an IArubaConnection bound to the given data provider's settings.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal interface IArubaConnectionFactory
{
    IArubaConnection Open(DataProvider dataProvider);
}
