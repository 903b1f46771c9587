/*
 * Declares asynchronously adding addresses to a devices response string, using an Azure token.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    interface ILocToAddressService
    {
        Task<string> AddAddressesAsync(string devicesResponse, string azureToken);
    }
}
