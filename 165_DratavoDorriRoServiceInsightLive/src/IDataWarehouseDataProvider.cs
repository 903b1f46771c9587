/*
 * Declares one asynchronous lookup that returns an integer default save-session window.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public interface IDataWarehouseDataProvider
    {
        Task<int> GetDefaultSaveSessionWindow();
    }
}
