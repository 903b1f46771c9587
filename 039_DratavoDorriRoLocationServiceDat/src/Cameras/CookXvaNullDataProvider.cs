/*
 * Implements the XVA provider interface without any database behind it. Reading XVAs always throws
 * InvalidOperationException, so it returns no data.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

public class CookXvaNullDataProvider : ICookXvaDataProvider 
{
    public Task<IReadOnlyCollection<CookDatabaseXvaModel>> GetAllXvasFromCookDatabase(CancellationToken token)
    {
        throw new InvalidOperationException("CookXvaNullDataProvider was created as there is no access to its required database. This provider cannot be used in this context.");
    }
}
