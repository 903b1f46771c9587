using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.Service.LocationManager.Api.Cameras;
using Dratavo.DorriRo.Service.LocationManager.Api.Extensions;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers
{
    /// <summary>
    /// REST controller managing cameras
    /// </summary>
    [Authorize]
    [LicenseAuthorize(LicenseStatus.Licensed)]
    [Route("camera")]
    public sealed class CameraController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CameraController));

        private readonly ICameraRepository cameraRepository;
        private readonly ILocationRepository locationRepository;
        private readonly ICameraBulkProcessor cameraBulkProcessor;
        /// <summary>
        /// Initializes a new instance of <see cref="CameraController" /> the class
        /// </summary>
        public CameraController(
            ICameraRepository cameraRepository,
            ILocationRepository locationRepository,
            ICameraBulkProcessor cameraBulkProcessor
            )
        {
            // All three dependencies are required; a missing one fails at construction rather than
            // on the first request.
            ArgumentNullException.ThrowIfNull(cameraRepository);
            ArgumentNullException.ThrowIfNull(locationRepository);
            this.cameraRepository = cameraRepository;
            this.locationRepository = locationRepository;
            this.cameraBulkProcessor = cameraBulkProcessor ?? throw new ArgumentNullException(nameof(cameraBulkProcessor));
        }

        /// <summary>
        /// Inserts new camera
        /// </summary>
        /// <param name="cameraDetails">Camera to insert</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns>Camera Id for inserted camera</returns>
        [HttpPost]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Guid>> Create([FromBody] CameraDetails cameraDetails, CancellationToken cancellationToken)
        {
            // A body that cannot be bound arrives as null; answering 400 here keeps it from
            // reaching the mapping and the repository.
            if (cameraDetails == null)
            {
                Log.Error($"Camera is null and can't be created");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "NullCameraIsNotCreated");
            }

            using (Log.TraceBegin())
            {
                // Sets the audit fields before mapping so they are part of the created record.
                SetLogActions(cameraDetails);
                var template = cameraDetails.ToCamera();
                var newId = await cameraRepository.Create(template, cancellationToken);
                Log.DebugFormat("Camera is created (id = {0})", newId);

                // The new id is used both as the location value and as the response body.
                return Created(newId.ToString(), newId);
            }
        }

        /// <summary>
        ///     XVS lookup data mapper with responses, 
        ///     providing applicable Options along with Code and Description if we return from the query, 
        ///     will validate numeric values,
        ///     validating supported codec std, bitrate, model and validating camera name should match XVA matade through Xview.
        /// </summary>
        /// <param name="request">bulk lookup request for validation</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>Xva lookup and validation of camera name</returns>
        [HttpPost("bulk/validateAndLookup")]
        public async Task<ActionResult<List<CameraBulkLookUpResponseModel>>> XvaLookupAndValidate([FromBody] List<CameraBulkLookUpModel> request, CancellationToken cancellationToken)
        {
            using (Log.TraceBegin())
            {
                // A null request is answered with 400; an empty list is passed on to the bulk
                // processor as it is.
                if (request == null)
                {
                    Log.Error("Lookup input null, validation unsuccessful");
                    return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "LookUpUnSuccessful", "Request Body is null");
                }
                // Validation and lookup are delegated entirely to the bulk processor, whose result
                // is returned as received.
                var validation =
                    await cameraBulkProcessor.LookUpXvaAndValidateCameraName(request, cancellationToken);

                Log.DebugFormat(CultureInfo.InvariantCulture, "Retrieved BssIds");
                return Ok(validation);
            }
        }

        /// <summary>
        /// Bulk create new cameras
        /// </summary>
        /// <param name="requests">list of cameras bulk request</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns>Camera Ids for bulk inserted cameras</returns>
        [HttpPost]
        [Route("bulkcreate")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IEnumerable<Guid>>> BulkCreate([FromBody] List<CameraBulkUpdateDetails> requests, CancellationToken cancellationToken)
        {
            // An empty list is rejected the same way as a missing body, so the repository is never
            // called with nothing to insert.
            if (requests == null || requests.Count == 0)
            {
                Log.Error($"No cameras to be inserted");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "NullCamerasIsNotUpdated");
            }
            using (Log.TraceBegin())
            {
                var bulkModel = new List<CameraBulkModel>();
                foreach (var cameraBulkRequest in requests)
                {
                    // Dereferences the Camera of each request item, so an item without a camera
                    // makes this throw rather than return 400.
                    SetLogActions(cameraBulkRequest.Camera);
                    bulkModel.Add(cameraBulkRequest.ToCameraBulkModel());
                }
                // All items are handed to the repository in one call, after every item has been
                // stamped and mapped.
                var newIds = await cameraRepository.BulkCreate(bulkModel, cancellationToken);

                // Only the ids from the returned map are sent back, not its keys.
                return Ok(newIds.Values);
            }
        }

        /// <summary>
        /// Updates camera with specific Id
        /// </summary>
        /// <param name="cameraId">Camera Id to update</param>
        /// <param name="cameraDetails">Updated camera</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns></returns>
        [HttpPut]
        [Route("{cameraId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Update([FromRoute] Guid cameraId, [FromBody] CameraDetails cameraDetails, CancellationToken cancellationToken)
        {
            if (cameraDetails == null)
            {
                Log.Error($"Camera is null and can't be updated.");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "NullCameraIsNotUpdated");
            }

            using (Log.TraceBegin())
            {
                // The route id wins over any id sent in the body, so a client cannot update a
                // different camera than the one it addressed.
                cameraDetails.Id = cameraId;
                // Must come after the id is set and before ToCamera, so the audit fields are
                // copied into the template that is stored.
                SetLogActions(cameraDetails);
                var template = cameraDetails.ToCamera();
                await cameraRepository.Update(template, cancellationToken);
                Log.DebugFormat("Camera {0} is updated", cameraId);

                return Ok();
            }
        }

        /// <summary>
        /// Delete the specific Camera
        /// </summary>
        /// <param name="cameraId">camera Id to delete</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns></returns>
        [HttpDelete]
        [Route("{cameraId}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Delete([FromRoute] Guid cameraId, CancellationToken cancellationToken)
        {
            using (Log.TraceBegin())
            {
                var isDeleted = await cameraRepository.Delete(cameraId, cancellationToken);
                // A false result from the repository is reported as 422 rather than 404, so a
                // caller cannot tell an unknown id from a camera that could not be removed.
                if (isDeleted)
                {
                    Log.DebugFormat("Camera {0} is deleted", cameraId);
                    return new NoContentResult();
                }
                Log.DebugFormat("Camera {0} can't be deleted", cameraId);
                return new UnprocessableEntityResult();
            }
        }

        /// <summary>
        /// Retrieves specific Camera
        /// </summary>
        /// <param name="cameraId">Camera Id</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns></returns>
        [HttpGet]
        [Route("{cameraId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Get([FromRoute] Guid cameraId, CancellationToken cancellationToken)
        {
            using (Log.TraceBegin())
            {
                var camera = await cameraRepository.GetById(cameraId, cancellationToken);
                // Only a null result counts as not found and gives 404.
                if (camera == null)
                {
                    Log.DebugFormat("Camera {0} not found", cameraId);
                    return NotFound();
                }

                Log.DebugFormat("Retrieved Camera {0}", cameraId);
                var cameraDetails = camera.ToCameraDetails();
                // Clears the secrets on the mapped details; the entity from the repository is not
                // touched here.
                RemoveSecret(cameraDetails);
                return Ok(cameraDetails);
            }
        }

        /// <summary>
        /// Gets All Camera with specific Xva Id
        /// </summary>
        /// <param name="xvaId">Xva Id</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns>All Camera with specific Xva Id</returns>
        [HttpGet("xvaId/{xvaId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<CameraDetails>>> GetByXvaId([FromRoute] int xvaId, CancellationToken cancellationToken)
        {
            using (Log.TraceBegin())
            {
                var cameras = await cameraRepository.GetCamerasByXvaId(xvaId, cancellationToken);
                // A null or empty result gives 204 with no body instead of 200 with an empty list.
                if (cameras.IsNullOrEmpty())
                {
                    Log.DebugFormat("No Cameras are found for XvaId : {0}", xvaId);
                    return new NoContentResult();
                }

                var cameraDetails = GetCameraDetailsList(cameras);

                Log.DebugFormat("Retrieved all Cameras for XvaId: {0}", xvaId);
                return Ok(cameraDetails);
            }
        }

        /// <summary>
        /// Gets cameras for specific location Id
        /// </summary>
        /// <param name="locationId">Location Id</param>
        /// <param name="cancellationToken">
        ///   A CancellationToken is used to deliver messages that an asynchronous or long-running synchronous operation should be canceled.
        /// </param>
        /// <returns>All cameras for specific location Id</returns>
        [HttpGet("getByLocationId/{locationId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<CameraDetails>>> GetByLocationId([FromRoute] Guid locationId, CancellationToken cancellationToken)
        {
            using (Log.TraceBegin())
            {
                // The location is resolved first because cameras are stored against its
                // LocationImageId, not against the location id.
                var location = await locationRepository.Get(locationId, cancellationToken);
                // An unknown location gives 404, while a known location without cameras gives 204,
                // so the two cases stay distinguishable.
                if (location == null)
                {
                    Log.DebugFormat("Location {0} is not found", locationId);
                    return NotFound();
                }

                // Every location that shares this LocationImageId gets the same cameras back.
                var cameras = await cameraRepository.GetByLocationImageId(location.LocationImageId, cancellationToken);
                if (cameras.IsNullOrEmpty())
                {
                    Log.DebugFormat("No Cameras are found for location Id: {0}", locationId);
                    return new NoContentResult();
                }

                var cameraDetails = GetCameraDetailsList(cameras);

                Log.DebugFormat("Retrieved all Camera for location Id: {0}", locationId);
                return Ok(cameraDetails);
            }
        }
        /// <summary>
        /// Maps each camera and blanks its secrets, so list endpoints never return stored
        /// passwords.
        /// </summary>
        private static List<CameraDetails> GetCameraDetailsList(IList<Camera> cameras)
        {
            return cameras.Select((camera) =>
            {
                var cameraDetails = camera.ToCameraDetails();
                RemoveSecret(cameraDetails);
                return cameraDetails;
            }).ToList();
        }

        /// <summary>
        /// Stamps the caller as both creator and modifier on the camera and on each connection info
        /// that is present. The same stamp is applied on update, so CreatedBy in the request is
        /// overwritten with the current user as well. Callers must run this before ToCamera or
        /// ToCameraBulkModel, or the audit fields are missing from what is stored.
        /// </summary>
        private void SetLogActions(CameraDetails cameraDetails)
        {
            cameraDetails.ModifiedBy = CurrentUserId();
            cameraDetails.CreatedBy = cameraDetails.ModifiedBy;
            if (cameraDetails.OnvifConnectionInfo != null)
            {
                cameraDetails.OnvifConnectionInfo.ModifiedBy = CurrentUserId();
                cameraDetails.OnvifConnectionInfo.CreatedBy = cameraDetails.ModifiedBy;
            }
            if (cameraDetails.RtspConnectionInfo != null)
            {
                cameraDetails.RtspConnectionInfo.ModifiedBy = CurrentUserId();
                cameraDetails.RtspConnectionInfo.CreatedBy = cameraDetails.ModifiedBy;
            }
        }

        /// <summary>
        /// Blanks the stored connection passwords on both the ONVIF and the RTSP credential before
        /// a camera leaves the service. Each path checks for null, so a camera without a connection
        /// info or without a credential passes through unchanged. Any new read endpoint that
        /// returns CameraDetails has to call this, as Get and GetCameraDetailsList do.
        /// </summary>
        private static void RemoveSecret(CameraDetails cameraDetails)
        {
            // Only the secret is cleared; the credential object stays, so callers still see its
            // other fields.
            if (cameraDetails.OnvifConnectionInfo?.Credential != null)
            {
                cameraDetails.OnvifConnectionInfo.Credential.Secret = string.Empty;
            }
            if (cameraDetails.RtspConnectionInfo?.Credential != null)
            {
                cameraDetails.RtspConnectionInfo.Credential.Secret = string.Empty;
            }
        }
    }
}
