using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Controllers
{
    public abstract class ApiControllerBase : BasicController
    {
        protected IActionResult Content(string json)
        {
            var httpResponseMessage = Request.CreateResponse(HttpStatusCode.OK);

            httpResponseMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

            return new HttpResponseMessageResult(httpResponseMessage);
        }
    }
}
