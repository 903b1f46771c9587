using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Package;
using System.Collections.Generic;
using System.Net.Http;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for package management
    /// </summary>
    [RoutePrefix("packages")]
    [Authorize]
    public interface IPackagesController
    {
        /// <summary>
        /// Provides all packages.
        /// </summary>
        /// <param name="deviceFamily">Get packages compatible with a platform.</param>
        /// <param name="search">Filter results by a package property.</param>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned data.</param>
        /// <returns>All packages.</returns>
        [HttpGet]
        [Route("")]
        IEnumerable<Package.Package> GetPackages(
            PackageDeviceFamily? deviceFamily = null,
            [FromUri] string search = "",
            DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Provides the versions for the specified package.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <returns>The versions for the specified package.</returns>
        [HttpGet]
        [Route("{referenceId}/versions")]
        IEnumerable<PackageVersion> GetPackageVersions(string referenceId);

        /// <summary>
        /// Creates a new package.
        /// </summary>
        /// <returns>The new package.</returns>
        [HttpPost]
        [Route("")]
        System.Web.Http.IHttpActionResult CreateNewPackage();

        /// <summary>
        /// Downloads the specified file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The specified file.</returns>
        [HttpGet]
        [Route("DownloadGeneralFile/{fileName}")]
        HttpResponseMessage DownloadFile(string fileName);
    }
}
