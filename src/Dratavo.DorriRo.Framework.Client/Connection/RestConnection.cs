using System;

using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// The connection of a client to one service or REST API.
    /// </summary>
    public class RestConnection : RestApiConnection, IConnection
    {
        public RestConnection(Uri baseAddress, string name = null)
            : this(new RestApiConfigModel
            {
                Name = name,
                BaseUri = (baseAddress ?? throw new ArgumentNullException(nameof(baseAddress))).ToString(),
                PortNumber = baseAddress.Port,
                ApiEndPoints = Array.Empty<IEndPointConfig>()
            })
        {
        }

        public RestConnection(IRestApiConfig restApiConfig)
            : base(restApiConfig)
        {
        }

        public Uri BaseAddress => ApiClient.HttpClient.BaseAddress;

        public void ResetClient() => ApplyToken(null);
    }
}
