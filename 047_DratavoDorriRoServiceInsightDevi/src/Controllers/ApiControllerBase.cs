/*
 * Turns raw JSON strings into MVC results for the service's controllers. Content builds a 200
 * message whose UTF-8 application/json body is the string as given, and ResponseToActionResult
 * wraps any such message.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
  public abstract class ApiControllerBase : BasicController
  {
    protected IActionResult Content(string json)
    {
      var httpResponseMessage = Request.CreateResponse(HttpStatusCode.OK);

      httpResponseMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");

      return ResponseToActionResult(httpResponseMessage);
    }


    protected IActionResult ResponseToActionResult(HttpResponseMessage response)
    {
        return new HttpResponseMessageResult(response);
    }
  }
}
