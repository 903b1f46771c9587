using System.Security.Claims;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Filters;
using Dratavo.DorriRo.Framework.RestApi.ModelBinders;

namespace Backend.Tests.RestApi
{
    public sealed class Item
    {
        public string Name { get; set; }

        public int Age { get; set; }

        public string Status { get; set; }
    }

    /// <summary>
    /// A controller of the kind the services write, echoing what its binders made of the query.
    /// </summary>
    [Route("items")]
    public sealed class ItemsController : BasicController
    {
        [HttpGet("ids")]
        public IEnumerable<int> Ids([ModelBinder(typeof(CsvModelBinder))] IEnumerable<int> ids = null) => ids;

        [HttpGet("filter")]
        public FilterCollection<Item> Filter([ModelBinder(typeof(FilterModelBinder<Item>))] FilterCollection<Item> filter = null) => filter;

        [HttpGet("sorted")]
        public string Sorted([ModelBinder(typeof(SortOrderModelBinder<Item>))] SortOrderCollection<Item> order = null)
        {
            var items = new[] { new Item { Name = "b", Age = 1 }, new Item { Name = "a", Age = 1 }, new Item { Name = "c", Age = 2 } };
            return order + "|" + string.Join(",", order.Sort(items).Select(item => item.Name));
        }

        [HttpGet("missing")]
        public string Missing() => throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Gone) { Content = new StringContent("gone") });
    }

    /// <summary>
    /// Hosts the controllers of the test assembly and of the RestApi assembly in a test server with
    /// the MVC setup the services use (Newtonsoft JSON, the contract validation filter) and a test
    /// sign-in (see <see cref="TestAuthenticationHandler"/>).
    /// </summary>
    internal static class RestApiTestHost
    {
        public static async Task<IHost> StartAsync(Action<IServiceCollection> configureServices = null)
        {
            var host = new HostBuilder()
                .ConfigureWebHost(web => web
                    .UseTestServer()
                    .ConfigureServices(services =>
                    {
                        services.AddTestAuthentication(request => request.Headers.Authorization == TestAuthenticationHandler.SchemeName ? [new Claim("UserId", "test")] : null);
                        services.AddAuthorization();
                        services.AddControllers(options => options.Filters.Add(new ContractValidationFilter()))
                            .AddApplicationPart(typeof(RestApiTestHost).Assembly)
                            .AddApplicationPart(typeof(BasicController).Assembly)
                            .AddNewtonsoftJson();
                        configureServices?.Invoke(services);
                    })
                    .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
                .Build();
            await host.StartAsync();
            return host;
        }
    }
}
