using System.Collections.Generic;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Email;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents the controller that handles the Email API.
    /// </summary>
    [RoutePrefix("emailProfiles")]
    [Authorize]
    public interface IEmailController
    {
        /// <summary>
        /// Gets all available Email Profiles.
        /// </summary>
        [HttpGet]
        [Route("")]
        IEnumerable<EmailProfile> GetEmailProfiles();

        /// <summary>
        /// Creates a new Email Profile.
        /// </summary>
        /// <param name="profile">EmailProfile containing information.<see cref="EmailProfile"/>.</param>
        [HttpPost]
        [Route("")]
        void CreateNewEmailProfile([FromBody] EmailProfile profile);

        /// <summary>
        /// Gets an Email Profile based on a name.
        /// </summary>
        /// <param name="name">Name of the profile to get.</param>
        [HttpGet]
        [Route("{name}")]
        EmailProfile GetEmailProfile(string name);

        /// <summary>
        /// Deletes an Email Profile.
        /// </summary>
        /// <param name="name">Name of the profile to delete.</param>
        [HttpDelete]
        [Route("{name}")]
        void DeleteEmailProfile(string name);

        /// <summary>
        /// Updates an existing Email Profile.
        /// </summary>
        /// <param name="name">Profile name.</param>
        /// <param name="profile">Existing Email Profile containing desired changes <see cref="EmailProfile"/>.</param>
        [HttpPut]
        [Route("{name}")]
        void UpdateExistingEmailProfile(string name, [FromBody] EmailProfile profile);
    }
}
