using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Account
{
    /// <summary>
    /// The account service as other services call it.
    /// </summary>
    [ServiceClient("account")]
    [RoutePrefix("")]
    public interface IAccountService : IBasicConnection
    {
        /// <summary>
        /// Gets the address of the default device server.
        /// </summary>
        [HttpGet]
        [Route("config/mcUri")]
        Task<MobiControlUriModel> GetMobiControlUri();

        /// <summary>
        /// Gets the read-only address of the ValraNix server.
        /// </summary>
        [HttpGet]
        [Route("config/valraNixUri")]
        Task<Dratavo.DorriRo.Framework.Model.ValraNixUri> GetValraNixUri();

        /// <summary>
        /// Gets the chat settings.
        /// </summary>
        [HttpGet]
        [Route("config/chat")]
        Task<Dratavo.DorriRo.Service.Contracts.Chat.ChatConfiguration> GetChatConfig();

        /// <summary>
        /// Gets the device-server service account.
        /// </summary>
        [HttpGet]
        [Route("config/mcServiceCredential")]
        Task<McServiceCredentialModel> GetMCServiceCredential();

        /// <summary>
        /// Gets a session of the device-server service account on one device-server connection.
        /// </summary>
        [HttpGet]
        [Route("config/mcServiceSession/{mcConnectionId}")]
        Task<McServiceSessionModel> GetMCServiceSession(int mcConnectionId);
    }

    /// <summary>
    /// The address of the device server.
    /// </summary>
    public class MobiControlUriModel
    {
        public string Uri { get; set; }
    }
}
