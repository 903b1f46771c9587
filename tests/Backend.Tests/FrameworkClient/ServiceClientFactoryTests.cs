using System.Net;
using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Security;
using Xunit;

namespace Backend.Tests.FrameworkClient
{
    public class ServiceClientFactoryTests
    {
        public class TestTicket
        {
            public int Id { get; set; }

            public string Title { get; set; }
        }

        [ServiceClient("ticket")]
        [RoutePrefix("tickets")]
        public interface ITestTicketService : IBasicConnection
        {
            [HttpGet]
            [Route("{id}")]
            Task<TestTicket> GetTicket(int id, string expand, string[] fields);

            [HttpPut]
            [Route("{id}")]
            Task UpdateTicket(int id, [FromBody] TestTicket ticket);
        }

        [Fact]
        public async Task CreateServiceClient_CallsTheServiceRouteWithTheBearerTokenAndMapsTheResponse()
        {
            using var server = new LocalHttpServer(200, "{\"id\":42,\"title\":\"Printer\"}");
            var factory = new ServiceClientFactory(new FakeServicesConfigurationManager(server.Port, "ticket"), new FakeHostProvider());

            var client = factory.CreateServiceClient<ITestTicketService>();
            client.Connection.ApplyToken("abc");
            var ticket = await client.GetTicket(42, "notes", new[] { "a", "b" });

            Assert.Equal("GET", server.Method);
            Assert.Equal("/dorriro/ticket/tickets/42?expand=notes&fields=a&fields=b", server.PathAndQuery);
            Assert.Equal("Bearer abc", server.Authorization);
            Assert.Equal(42, ticket.Id);
            Assert.Equal("Printer", ticket.Title);
        }

        [Fact]
        public async Task CreateServiceClient_SendsTheBodyAsJsonAndThrowsWhenTheServiceRefuses()
        {
            using var server = new LocalHttpServer(403, "\"denied\"");
            var factory = new ServiceClientFactory(new FakeServicesConfigurationManager(server.Port, "ticket"), new FakeHostProvider());
            var client = factory.CreateServiceClient<ITestTicketService>();

            var error = await Assert.ThrowsAsync<RestRequestException>(() => client.UpdateTicket(7, new TestTicket { Id = 7, Title = "Screen" }));

            Assert.Equal("PUT", server.Method);
            Assert.Equal("/dorriro/ticket/tickets/7", server.PathAndQuery);
            Assert.Equal("{\"Id\":7,\"Title\":\"Screen\"}", server.Body);
            Assert.Null(server.Authorization);
            Assert.Equal(HttpStatusCode.Forbidden, error.StatusCode);
            Assert.Equal("\"denied\"", error.ResponseContent);
        }
    }
}
