namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.RestApi.Security;

    /// <summary>
    /// The data-generation controller Startup registers with the container. No action of it is
    /// called anywhere, so it serves no route.
    /// </summary>
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class DatagenController : ApiControllerBase
    {
    }
}
