using System.Net;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Net.Http.Headers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using LogManager = log4net.LogManager;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers;

[Authorize]
[Route("location/image")]
[LicenseAuthorize]
[HasAnyGeneralAccess("LsFloorsAccess")]
public sealed class LocationImageController : BaseController
{
    private static readonly log4net.ILog LogObject = LogManager.GetLogger(typeof(LocationImageController));
    private readonly ILocationImageRepository _locationImage;

    public LocationImageController(ILocationImageRepository location)
    {
        ArgumentNullException.ThrowIfNull(location, nameof(location));
        _locationImage = location;

        LogObject.Debug("LocationImageController Controller Initialized");
    }

    /// <summary>Creates a new location image.</summary>
    /// <param name="locationImage">Location Image data.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.Created"/> (201) status code with the id (GUID) of the location image.
    /// </returns>
    /// <response code="201">Location image has been created.</response>
    /// <response code="400">The request was malformed.</response>
    /// <response code="422">Cannot process the request.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpPost, Route("")]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<Guid>> Create([FromBody] LocationImageSource locationImage)
    {
        if (locationImage == null)
        {
            LogObject.Error("Location image is null and can't be created");

            // The null check runs before TraceBegin, so rejected requests produce no trace
            // entries.
            return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_LocationImage_Create_Null");
        }

        LogObject.TraceBegin();
        try
        {
            // Creator and modifier come from the authenticated user, overriding whatever the body
            // supplied.
            locationImage.CreatedBy = CurrentUserId();
            locationImage.ModifiedBy = locationImage.CreatedBy;
            locationImage.Extension = InferExtension(locationImage);

            Guid id = await _locationImage.Create(locationImage);

            LogObject.DebugFormat("Location Image ({Name}) is created (id = {Id})", locationImage.Name, id);

            return Created(id.ToString(), id);
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Creates new location images.</summary>
    /// <param name="files">Files content enclosed in the request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.Created"/> (201) status code with the ids (GUID) of the location images.
    /// </returns>
    /// <response code="201">Location image has been created.</response>
    /// <response code="400">The request was malformed.</response>
    /// <response code="422">Cannot process the request.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpPost, Route("bulk")]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<IEnumerable<Guid>>> CreateBulk([FromForm] List<IFormFile> files,
        CancellationToken cancellationToken)
    {
        // One null entry rejects the whole batch, before any file is read.
        if (files == null || files.Count == 0 || files.Contains(null))
        {
            LogObject.Error("No files were provided for bulk upload or request contained nulls");

            return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_LocationImage_Create_Bulk_Null");
        }

        LogObject.TraceBegin();
        try
        {
            // The user id is read once so every image in the batch carries the same creator and
            // modifier.
            Guid userId = CurrentUserId();
            List<LocationImageSource> locationImageSources = new();

            foreach (IFormFile file in files)
            {
                using (MemoryStream ms = new())
                {
                    // Each file is fully buffered in memory, so the request size bounds the memory
                    // used by the batch.
                    await file.CopyToAsync(ms, cancellationToken);
                    byte[] content = ms.ToArray();

                    locationImageSources.Add(new LocationImageSource
                    {
                        Name = Guid.NewGuid().ToString(),
                        Image = content,
                        OriginSourceType = LocationImageSourceType.UserProvided,
                        DisplayName = Path.GetFileNameWithoutExtension(file.FileName),
                        Extension = InferName(file.FileName),
                        CreatedBy = userId,
                        ModifiedBy = userId
                    });
                }
            }

            var ids = await _locationImage.BulkCreate(locationImageSources, cancellationToken);

            LogObject.DebugFormat("Created {0} new location images", ids.Count);

            // The ids are returned in the body; the location header is empty because a batch has
            // no single resource URI.
            return Created(string.Empty, ids);
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Gets all location images.</summary>
    /// <param name="recordCount">Number of location image records to return from the query.</param>
    /// <param name="configuredFilter">Filter by configured status.</param>
    /// <param name="skip">A number of items to skip.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.OK"/> (200) status code with the location image list.
    /// </returns>
    /// <response code="200">The user's location image list.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpGet, Route("")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<IList<LocationImage>>> GetAll(int? recordCount,
        LocationImageConfiguredType? configuredFilter,
        int? skip,
        CancellationToken cancellationToken)
    {
        LogObject.TraceBegin();
        try
        {
            var filter = new LocationImageRequestFilter(recordCount, skip, configuredFilter);
            var details = await _locationImage.GetAll(filter, cancellationToken);

            return Ok(details);
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Gets a location image source.</summary>
    /// <param name="locationImageId">Location image id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.OK"/> (200) status code with the location image source.
    /// </returns>
    /// <response code="200">The location image source.</response>
    /// <response code="404">The location image source was not found.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpGet, Route("source/{locationImageId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ResponseCache(Duration = 5)]
    public async Task<ActionResult> GetImageSource(Guid locationImageId, CancellationToken cancellationToken)
    {
        LogObject.TraceBegin();
        try
        {
            // The modified date is read before the image, so an unchanged image costs one small
            // query and the 304 skips loading the content.
            var lastModifiedDateTime = await _locationImage.GetModifiedDate(locationImageId, cancellationToken);
            // The entity tag is the repository's modified date in ticks, so any update to the
            // image changes the tag and invalidates cached copies held by clients.
            EntityTagHeaderValue eTag = new(new($"\"{lastModifiedDateTime.Ticks}\""));
            // The header value is compared verbatim, so a tag list in one header or a weak tag
            // does not match and the full image is sent again.
            if (Context.Request.Headers.IfNoneMatch.Contains(eTag.Tag.Value))
            {
                return StatusCode(HttpStatusCode.NotModified);
            }

            var details = await _locationImage.Get(locationImageId, cancellationToken);

            if (details is null)
            {
                LogObject.DebugFormat("Location Image Source {Id} not found", locationImageId);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            LogObject.DebugFormat("Retrieved a Location Image Source {Id}", locationImageId);
            string? imageName = string.IsNullOrWhiteSpace(details.Extension)
                ? null
                : $"{details.Name}.{details.Extension}";
            // An image without a stored extension, or with one that does not map to an image MIME
            // type, is served as application/octet-stream.
            return new FileStreamResult(new MemoryStream(details.Image), InferImageContentType(imageName))
            {
                EntityTag = eTag
            };
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Gets a location image.</summary>
    /// <param name="locationImageId">Location image id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.OK"/> (200) status code with the location image.
    /// </returns>
    /// <response code="200">The location image.</response>
    /// <response code="404">The location image was not found.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpGet, Route("{locationImageId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> Get(Guid locationImageId, CancellationToken cancellationToken)
    {
        LogObject.TraceBegin();
        try
        {
            var details = await _locationImage.GetDetails(locationImageId, cancellationToken);

            if (details is null)
            {
                LogObject.DebugFormat("Location Image {Id} not found", locationImageId);
                return NotFound();
            }

            LogObject.DebugFormat("Retrieved a Location Image {Id}", locationImageId);

            return Ok(details);
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Updates a location image.</summary>
    /// <param name="locationImageId">Location image id.</param>
    /// <param name="image">Updated image.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.OK"/> (200) status code with the updated location.
    /// </returns>
    /// <response code="200">The updated location.</response>
    /// <response code="400">The request was malformed.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpPut, Route("{locationImageId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> Update([FromRoute] Guid locationImageId, [FromBody] LocationImageSource image)
    {
        if (image == null)
        {
            LogObject.Error("Location image is null and can't be updated.");

            return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_LocationImage_Update_Null");
        }

        LogObject.TraceBegin();
        try
        {
            // The route id wins over any Id in the body, so the body cannot redirect the update to
            // another image.
            image.Id = locationImageId;
            image.ModifiedBy = CurrentUserId();
            image.Extension = InferExtension(image);

            await _locationImage.Update(image);

            LogObject.DebugFormat("Location {Id} is updated", image.Id);

            return Ok();
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>Deletes a location image.</summary>
    /// <param name="locationImageId">Location image id.</param>
    /// <returns>
    /// A <see cref="System.Net.HttpStatusCode.NoContent"/> (204) status code.
    /// </returns>
    /// <response code="204">Location image has been removed.</response>
    /// <response code="422">Cannot process the request.</response>
    /// <response code="500">A server error occurred.</response>
    [HttpDelete, Route("{locationImageId}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> Delete([FromRoute] Guid locationImageId)
    {
        LogObject.TraceBegin();
        try
        {
            // A false result from the repository maps to 422 rather than 404, so a missing image
            // and one that cannot be removed look the same to the client.
            if (await _locationImage.Delete(locationImageId))
            {
                LogObject.DebugFormat("Location image {Id} is deleted", locationImageId);

                return StatusCode(HttpStatusCode.NoContent);
            }

            LogObject.DebugFormat("Location image {Id} can't be deleted", locationImageId);

            return StatusCode(HttpStatusCode.UnprocessableEntity);
        }
        finally
        {
            LogObject.TraceEnd();
        }
    }

    /// <summary>
    /// The client's Extension is never stored as sent; it is replaced with the normalized value, or
    /// null when no image type can be inferred.
    /// </summary>
    private static string? InferExtension(LocationImage locationImage)
    {
        string? fullName = string.IsNullOrWhiteSpace(locationImage.Extension)
            ? null
            : $"{locationImage.Name}.{locationImage.Extension}";
        // A stored extension is tried first as "Name.Extension"; if it is missing or is not an
        // image type, the extension is taken from Name itself, and null is returned when neither
        // yields an image type.
        return InferName(fullName) ?? InferName(locationImage.Name);
    }

    /// <summary>
    /// Returns the extension only when the name maps to an image MIME type; any other known type,
    /// such as text, yields null.
    /// </summary>
    private static string? InferName(string? name)
    {
        if (!InferMimeType(name, out _))
        {
            return null;
        }

        int extensionDelimiterIndex = name!.LastIndexOf('.');
        if (extensionDelimiterIndex < 0)
        {
            return null;
        }

        // The result keeps the leading dot and is upper-cased, e.g. "plan.png" gives ".PNG".
        return name[extensionDelimiterIndex..].ToUpperInvariant();
    }

    private static bool InferMimeType(string? name, out string mimeType)
    {
        FileExtensionContentTypeProvider provider = new();
        // Only MIME types in the "image/" family count, so a recognized non-image extension is
        // treated the same as an unknown one.
        if (!string.IsNullOrWhiteSpace(name) && provider.TryGetContentType(name, out mimeType!) &&
            mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        mimeType = null!;
        return false;
    }

    private static string InferImageContentType(string? name)
    {
        if (!InferMimeType(name, out string? mimeType))
        {
            return "application/octet-stream";
        }

        return mimeType;
    }
}
