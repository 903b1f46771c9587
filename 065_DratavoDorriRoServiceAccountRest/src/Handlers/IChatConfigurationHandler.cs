using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Service.Contracts.Chat;

namespace Dratavo.DorriRo.Service.Account.RestApi.Handlers
{
    /// <summary>Reads and changes the chat settings.</summary>
    public interface IChatConfigurationHandler
    {
        Task<ChatConfiguration> GetConfiguration();
        Task<IActionResult> UpdateConfiguration(ChatConfiguration configuration, Guid? userId, Guid dorriroSessionId);
        Task HandleAdminDisabled();
    }
}
