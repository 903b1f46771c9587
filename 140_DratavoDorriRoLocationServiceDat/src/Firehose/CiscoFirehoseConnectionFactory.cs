/*
 * Builds a new firehose connection for a data provider, and every connection it creates shares
 * this factory's single converter.
 */
using System.Diagnostics.CodeAnalysis;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

internal class CiscoFirehoseConnectionFactory : ICiscoFirehoseConnectionFactory
{
    private readonly ICiscoFirehoseConverter _converter;

    public CiscoFirehoseConnectionFactory(ICiscoFirehoseConverter converter)
    {
        _converter = converter;
    }

    [ExcludeFromCodeCoverage(Justification = "Simple constructor invocation - nothing to test.")]
    public ICiscoFirehoseConnection Create(DataProvider dataProvider)
    {
        // A new connection is returned on each call, and it does not start until StartAsync is
        // called.
        return new CiscoFirehoseConnection(dataProvider, _converter);
    }
}
