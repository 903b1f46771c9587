using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Logs;
using Dratavo.MobiControl.Contracts.PublicApi.Package;
using Dratavo.MobiControl.Contracts.PublicApi.Profile;
using System;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for profile management
    /// </summary>
    [RoutePrefix("profiles")]
    [Authorize]
    public interface IProfilesController
    {
        /// <summary>
        /// Provides all profiles.
        /// </summary>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned profiles.</param>
        /// <returns>All profiles.</returns>
        [HttpGet]
        [Route("")]
        IEnumerable<ProfileSummary> GetProfiles(DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Create a new profile assigned to a device group.
        /// </summary>
        /// <param name="profileRequest">The profile to create including package assignment and group assignment.</param>
        /// <returns>The newly created profile.</returns>
        [HttpPost]
        [Route("")]
        ProfileSummary CreateProfile([FromBody] Profile.Profile profileRequest);

        /// <summary>
        /// Add package to profile.
        /// </summary>
        /// <param name="referenceId">The package reference id.</param>
        /// <param name="packageInfos">package reference id's to add to profile.</param>
        /// <returns>Returns ProfileSummary.</returns>
        [HttpPut]
        [Route("{referenceId}/packages")]
        ProfileSummary AddPackageToProfile(string referenceId, PackageInfo[] packageInfos);

        /// <summary>
        /// Assigns the specified profile to an existing device group one at a time.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <param name="profileAssignment">The profile assignment.</param>
        /// <returns>Profile summary.</returns>
        [HttpPut]
        [Route("{referenceId}/assignment")]
        ProfileSummary AssignProfile(string referenceId, [FromBody] ProfileAssignment profileAssignment);

        /// <summary>
        /// Provides the specified profile.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <returns>The specified profile.</returns>
        [HttpGet]
        [Route("{referenceId}")]
        ProfileSummary GetProfile(string referenceId);

        /// <summary>
        /// Provides the packages for the specified profile.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned packages.</param>
        /// <returns>The packages for the specified profile.</returns>
        [HttpGet]
        [Route("{referenceId}/packages")]
        PackageInfo[] GetProfilePackages(string referenceId, DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Provides the specified profile's security rights.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <returns>The specified profile's security rights.</returns>

        [HttpGet]
        [Route("{referenceId}/rights")]
        Right[] GetProfileRights(string referenceId);

        /// <summary>
        /// Provides the logs for the specified profile.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <param name="logSeverity">The log severity filter.</param>
        /// <param name="startTime">The start time filter.</param>
        /// <param name="endTime">The end time filter.</param>
        [HttpGet]
        [Route("{referenceId}/logs")]
        LogEntry[] GetProfileLogs(string referenceId, [FromUri] LogSeverity? logSeverity = null, [FromUri] DateTime? startTime = null, [FromUri] DateTime? endTime = null);

        /// <summary>
        ///  Provides assignment information for the specified profile.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <returns>The profile assignment information.</returns>
        [HttpGet]
        [Route("{referenceId}/assignment")]
        ProfileAssignment GetProfileAssignment(string referenceId);

        /// <summary>
        /// Provides the profile device assignment summary.
        /// </summary>
        /// <param name="referenceId">The reference identifier.</param>
        /// <returns>The profile device assignment summary.</returns>
        [HttpGet]
        [Route("{referenceId}/deviceAssignmentSummary")]
        DeviceAssignmentSummary GetProfileDeviceAssignmentSummary(string referenceId);
    }
}
