using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;
using Dratavo.DorriRo.Service.Ticket.RestApi.Controllers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Filters;
using Unity;

namespace Dratavo.DorriRo.Service.Ticket.RestApi
{
    /// <summary>
    /// Hosts the ticket service (tickets and device snapshots); its settings are read from the "ticket" config section.
    /// </summary>
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "ticket";

        public override string ConfigSectionName => ServiceName;

        public override bool UseDependencyResolver => true;

        public override IEnumerable<string> ConnectionStringNames => [DependencyInjection.ConnectionStringName];

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);

            container.RegisterType<TicketContextFilter>();
            container.RegisterType<ITicketsAuthorizationService, TicketsAuthorizationService>();
            container.RegisterType<TicketsController>();
            container.RegisterType<SnapshotController>();
        }
    }
}
