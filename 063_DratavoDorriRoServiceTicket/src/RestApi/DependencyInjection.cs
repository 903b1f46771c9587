using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;
using Dratavo.DorriRo.Service.Ticket.Snapshot.Database;
using Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Ticket.RestApi
{
    /// <summary>
    /// Registers the ticket service and its data providers, which read the ticket database ("TicketDatabaseConnection").
    /// </summary>
    public static class DependencyInjection
    {
        public const string ConnectionStringName = "TicketDatabaseConnection";

        public static void AddTicketService(this IUnityContainer container)
        {
            container.RegisterFactory<string>(ConnectionStringName,
                c => c.Resolve<IConfigurationManager>().ConnectionStrings[ConnectionStringName]?.ConnectionString);
            var connection = new InjectionConstructor(new ResolvedParameter<string>(ConnectionStringName));
            container.RegisterType<ITicketDeviceProvider, TicketDeviceProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<ITicketActivityProvider, TicketActivityProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<IRepositoryProvider, RepositoryProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<ITicketProvider, TicketProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<ITicketWatcherProvider, TicketWatcherProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<IThumbnailProvider, DefaultThumbnailProvider>();
            container.RegisterType<IAttachmentProvider, DefaultAttachmentProvider>();
            container.RegisterType<IDownloadProvider, FolderDownloadProvider>();
            container.RegisterType<IXSightTicketService, DorriRoTicketService>();
            container.RegisterType<ITicketsService, TicketsService>();
            container.RegisterType<ISectionHelper, SectionHelper>();
            container.RegisterType<ISnapshotTransformationProvider, SnapshotTransformationProvider>();
            container.RegisterType<ISnapshotDataProvider, SnapshotDataProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<ISnapshotSectionDataProvider, SnapshotSectionDataProvider>(new ContainerControlledLifetimeManager(), connection);
            container.RegisterType<ISnapshotAcquisitionProvider, SnapshotAcquisitionProvider>();
            container.RegisterType<ISnapshotProvider, SnapshotProvider>();
        }
    }
}
