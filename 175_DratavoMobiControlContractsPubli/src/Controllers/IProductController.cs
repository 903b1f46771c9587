using Dratavo.Api.Metadata;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for product
    /// </summary>
    [RoutePrefix("product")]
    public interface IProductController
    {
        /// <summary>
        /// Activates a MobiControlCore using a registration code.
        /// </summary>
        /// <param name="registrationCode">The registration code.</param>
        [HttpPut]
        [Route("registrationCode")]
        void SetRegistrationCode([FromBody][Required] string registrationCode);

        /// <summary>
        /// Reads the license file from the request and stores it on the server.
        /// </summary>
        [HttpPut]
        [Route("licenceFile")]
        Task SetLicenceFile();

        /// <summary>
        /// Returns the End User Licence Text.
        /// </summary>
        /// <returns>The End User Licence Text.</returns>
        [HttpGet]
        [Route("eula")]
        [Authorize]
        string GetEulaText();
    }
}
