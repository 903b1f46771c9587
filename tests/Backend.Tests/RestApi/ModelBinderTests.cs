using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.RestApi
{
    public class ModelBinderTests
    {
        [Fact]
        public async Task Binders_ParseCsvListFilterAndSortOrderFromQuery()
        {
            using var host = await RestApiTestHost.StartAsync();
            var client = host.GetTestClient();

            Assert.Equal("[1,2,3]", await client.GetStringAsync("/items/ids?ids=1,2&ids=3"));

            var filter = JArray.Parse(await client.GetStringAsync("/items/filter?filter=name:a,status:Open,NAME:b"));
            Assert.Equal("Name", (string)filter[0]["propertyName"]);
            Assert.Equal(new[] { "a", "b" }, filter[0]["values"].ToObject<string[]>());
            Assert.Equal("Status", (string)filter[1]["propertyName"]);

            Assert.Equal("age-,name|c,a,b", await client.GetStringAsync("/items/sorted?order=age-,name"));
        }

        [Theory]
        [InlineData("/items/ids?ids=1,x")]
        [InlineData("/items/filter?filter=colour:red")]
        [InlineData("/items/sorted?order=colour")]
        public async Task Binders_RefuseValuesTheModelCannotTake(string query)
        {
            using var host = await RestApiTestHost.StartAsync();

            var response = await host.GetTestClient().GetAsync(query);

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }
    }
}
