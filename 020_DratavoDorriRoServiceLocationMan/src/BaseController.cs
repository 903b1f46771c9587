/*
 * Reads the caller's user ID from the "UserId" claim as a GUID for derived controllers, and puts
 * the exception filter on all of them. A missing or non-GUID claim becomes a 401
 * HttpResponseException, which the translator passes through unchanged.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Security.Claims;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    /// <summary>
    /// ServiceFilter resolves ExceptionFilter from dependency injection, so it must be registered
    /// there.
    /// </summary>
    [ServiceFilter(typeof(ExceptionFilter))]
    public class BaseController : BasicController
    {
        protected Guid CurrentUserId()
        {
            var currentUserClaim = (User?.Identity as ClaimsIdentity)?.Claims.FirstOrDefault(item => item.Type == "UserId")?.Value;
            if (currentUserClaim is null)
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized) { ReasonPhrase = "UserId (GUID) must be claimed" });

            if (!Guid.TryParse(currentUserClaim, out var result))
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Unauthorized) { ReasonPhrase = "UserId claim must be GUID" });

            return result;
        }
    }
}
