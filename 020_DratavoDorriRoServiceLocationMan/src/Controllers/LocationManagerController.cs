/*
 * Answers a GET on the empty route with a fixed "Active" text for callers who pass authorization
 * and the license check; the class keeps no state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Security;
using LogManager = log4net.LogManager;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers;

[Authorize, LicenseAuthorize]
public class LocationManagerController : BaseController
{
    private static readonly log4net.ILog LogObject = LogManager.GetLogger(typeof(LocationManagerController));

    public LocationManagerController()
    {
        LogObject.Info("Location Manager Controller initialized");
    }

    [HttpGet, Route("")]
    public IActionResult Status()
    {
        // The body is fixed, so a 200 shows only that the service is responding.
        return Ok("Active");
    }
}
