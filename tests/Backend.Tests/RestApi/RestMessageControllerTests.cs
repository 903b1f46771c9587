using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Messaging;
using Xunit;

namespace Backend.Tests.RestApi
{
    public class RestMessageControllerTests
    {
        [Fact]
        public async Task PostedMessage_IsHandedToTheMessengersOfTheProcess_AndNeedsSignIn()
        {
            var registry = new FakeMessengerRegistry();
            using var host = await RestApiTestHost.StartAsync(services => services.AddSingleton<IMessengerRegistry>(registry));
            var client = host.GetTestClient();
            var body = JsonConvert.SerializeObject(new Message<object> { Id = Guid.NewGuid(), Name = "Ticket.Updated", Sender = "ticket", TypedContent = new { TicketId = "7" } });

            var anonymous = await client.PostAsync("/messages", new StringContent(body, Encoding.UTF8, "application/json"));
            var request = new HttpRequestMessage(HttpMethod.Post, "/messages") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            request.Headers.Add("Authorization", TestAuthenticationHandler.SchemeName);
            var signedIn = await client.SendAsync(request);

            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            Assert.Equal(ResponseStatus.Handled, JsonConvert.DeserializeObject<ResponseStatus>(await signedIn.Content.ReadAsStringAsync()));
            Assert.Equal("Ticket.Updated", Assert.Single(registry.Messages).Name);
        }
    }
}
