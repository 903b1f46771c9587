/*
 * Creates ClientHolder instances for a principal, supplying the SignalR configuration and JWT
 * format it was given so callers need not pass them each time.
 */
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Handlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Factories
{
    internal class ClientHolderFactory
    {
        private SignalRConfiguration SignalRConfiguration { get; }
        private CustomJwtFormat JwtFormat { get; }

        public ClientHolderFactory(SignalRConfiguration signalRConfiguration, CustomJwtFormat jwtFormat)
        {
            this.SignalRConfiguration = signalRConfiguration;
            this.JwtFormat = jwtFormat;
        }

        /// <summary>
        /// Passes no connection event, so the holder starts with no registered connections and no
        /// short-term passwords.
        /// </summary>
        public ClientHolder Build(IPrincipal principal)
        {
            var result = new ClientHolder(SignalRConfiguration, principal, JwtFormat);

            return result;
        }
    }
}
