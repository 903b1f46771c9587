using System.Threading.Tasks;
using Ida.Server.Common.Models;

namespace Ida.Server.Common
{
    interface IMellerexConfigurationProvider
    {
        /// <summary>
        /// Asynchronous; callers must await the MellerexConfigModel before using it.
        /// </summary>
        Task<MellerexConfigModel> GetConfig();
    }
}
