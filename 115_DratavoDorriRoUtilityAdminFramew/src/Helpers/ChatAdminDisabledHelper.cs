using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

/// <summary>
/// Tells the account service that chat administration was disabled, so it drops the chat admin
/// rights at once.
/// </summary>
public static class ChatAdminDisabledHelper
{
    public static async Task<bool> SendChatAdminDisabled(IRestApiConfig accountApiConfig, IEncryptionManager encryptionManager)
    {
        var connection = new BasicConnection(accountApiConfig);
        var response = await connection.Connection.HttpPostAsync("config/chatAdminDisabled");
        return response.IsSuccessStatusCode;
    }
}
