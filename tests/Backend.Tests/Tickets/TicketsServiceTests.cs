using Unity;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.RestApi;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;

namespace Backend.Tests.Tickets;

/// <summary>
/// The ticket service that AddTicketService registers, over a faked repository (the fake's connection string is not
/// one, so reaching the ticket database ends in an ArgumentException).
/// </summary>
public sealed class TicketsServiceTests
{
    private static readonly Guid User = Guid.NewGuid();

    private int _databaseReached;

    private ITicketsService Service()
    {
        var container = new UnityContainer();
        container.AddTicketService();
        container.RegisterInstance(FakeOf.Create<IRepositoryProvider>(("get_ConnectionString", (_, _) =>
        {
            Interlocked.Increment(ref _databaseReached);
            return "no ticket database";
        })));
        var service = container.Resolve<ITicketsService>();
        Assert.IsType<TicketsService>(service);
        return service;
    }

    [Fact]
    public void ASelfServiceTicketIsReportedByItsCreator()
    {
        var draft = new DraftTicketModel { Title = "No mail", ReporterId = Guid.NewGuid() };

        Assert.Throws<ArgumentException>(() => Service().CreateSSPTicket(draft, User));

        Assert.Equal(User, draft.ReporterId);
        Assert.Equal(1, _databaseReached);
    }
}
