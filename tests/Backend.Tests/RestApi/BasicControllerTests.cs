using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace Backend.Tests.RestApi
{
    public class BasicControllerTests
    {
        [Fact]
        public async Task HttpResponseException_AnswersWithTheResponseItCarries()
        {
            using var host = await RestApiTestHost.StartAsync();

            var response = await host.GetTestClient().GetAsync("/items/missing");

            Assert.Equal(HttpStatusCode.Gone, response.StatusCode);
            Assert.Equal("gone", await response.Content.ReadAsStringAsync());
        }
    }
}
