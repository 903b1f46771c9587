/*
 * Serves the HTTP endpoints under the dataprovider route for managing location data providers.
 * Every request must pass authentication, hold a valid license and have the data provider access
 * grant declared on the class. Writes go through the data provider repository and, once stored,
 * are announced by routing a DataProviderEvent through the location service client. Reads load
 * providers from the repository, blank credential secrets, resolve creator and modifier names from
 * user info fetched once per request, and map the result into DataProviderDetails. Connection
 * tests, map hierarchies and floor images are handed to the location data adapter, and access
 * point refreshes to the access point importer.
 */
using System.Net;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.Service.LocationManager.Api.Extensions;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;
using Dratavo.DorriRo.Service.UserInfo.Database.Interface;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers;

/// <summary>
/// Exposes Data provider operations.
/// </summary>
[Authorize]
[Route("dataprovider")]
[LicenseAuthorize(LicenseStatus.Valid)]
[HasAnyGeneralAccess(GrantType.LsDataProvidersAccess)]
public sealed class DataProviderController : UserInfoController<DataProvider>
{
    /// <summary>
    /// One static logger shared by all controller instances; every action's trace scope and its
    /// debug and error messages go through it.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(DataProviderController));
    /// <summary>
    /// Stores providers and their credentials, assigns ids on create, and reports deletion results
    /// that include the ids of locations removed with the providers.
    /// </summary>
    private readonly IDataProviderRepository _dataProviderRepository;
    /// <summary>
    /// Looks up public endpoint URLs by provider type; Get uses one as the webhook URL and the type
    /// status endpoint uses all of them.
    /// </summary>
    private readonly IDataProviderEndpointsRepository _dataProviderEndpointsRepository;
    /// <summary>
    /// Routes CRUD events after writes; the first argument is the affected provider id, or
    /// Guid.Empty when one event covers several providers.
    /// </summary>
    private readonly ILocationServiceClient _locationServiceClient;
    /// <summary>
    /// Handles the provider-side calls: connection tests, map hierarchy and floor images.
    /// </summary>
    private readonly ILocationDataAdapter _locationDataAdapter;
    /// <summary>
    /// Updates access points for a set of floor ids on request.
    /// </summary>
    private readonly IAccessPointImporter _accessPointImporter;

    #region Constructor

    /// <summary>
    /// Each dependency is checked as it is assigned, and a null one fails construction at once with
    /// an ArgumentNullException that names the unresolved interface. A missing registration
    /// therefore shows up when the controller is built. userInfoDataProvider is passed to the base
    /// controller, whose inherited methods supply the current user id and user info lookups.
    /// </summary>
    public DataProviderController(IDataProviderRepository dataProviderRepository,
        IDataProviderEndpointsRepository dataProviderEndpointsRepository, ILocationServiceClient locationServiceClient,
        ILocationDataAdapter locationDataAdapter, IUserInfoDataProvider userInfoDataProvider,
        IAccessPointImporter accessPointImporter) : base(userInfoDataProvider)
    {
        _dataProviderRepository = dataProviderRepository ??
                                  throw new ArgumentNullException(nameof(dataProviderRepository),
                                      $"Type {nameof(IDataProviderRepository)} can't be resolved.");

        _dataProviderEndpointsRepository = dataProviderEndpointsRepository ??
                                           throw new ArgumentNullException(nameof(dataProviderEndpointsRepository),
                                               $"Type {nameof(IDataProviderEndpointsRepository)} can't be resolved.");

        _locationServiceClient = locationServiceClient ?? throw new ArgumentNullException(nameof(locationServiceClient),
            $"Type {nameof(ILocationServiceClient)} can't be resolved.");

        _locationDataAdapter = locationDataAdapter ?? throw new ArgumentNullException(nameof(locationDataAdapter),
            $"Type {nameof(ILocationDataAdapter)} can't be resolved.");

        _accessPointImporter = accessPointImporter ?? throw new ArgumentNullException(nameof(accessPointImporter),
            $"Type {nameof(IAccessPointImporter)} can't be resolved.");

        Log.Debug($"Data Provider Controller Initialized");
    }

    #endregion

    /// <summary>
    /// Creates new Data provider.
    /// </summary>
    /// <param name="dataProvider">Data provider definition</param>
    /// <response code="201">Data provider is created.</response>
    /// <response code="400">Bad request.</response>
    /// <response code="422">Unprocessible request.</response>
    /// <response code="500">Server error</response>
    [HttpPost]
    [Route("")]
    [ProducesResponseType((int)HttpStatusCode.Created)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<Guid>> Create([FromBody] DataProvider? dataProvider)
    {
        // The null-body check runs before the trace scope opens, so a missing body returns 400
        // with the ls_DataProvider_Create_Null key and nothing is written or routed.
        if (dataProvider is null)
        {
            Log.Error($"Data provider is null and can't be created");
            return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest,
                "ls_DataProvider_Create_Null");
        }

        using (Log.TraceBegin())
        {
            // Audit fields are set on the server from the caller's identity, overwriting any
            // values the client sent; on creation the modifier is the same user as the creator.
            dataProvider.CreatedBy = CurrentUserId();
            dataProvider.ModifiedBy = dataProvider.CreatedBy;
            // The repository assigns the id, and the create event is routed only after the insert
            // returns. If routing throws, the provider is already stored but the request does not
            // reach the 201 response.
            var id = await _dataProviderRepository.Create(dataProvider);

            var dataProviderEvent = new DataProviderEvent(CrudEventType.Create, id);
            await _locationServiceClient.RouteEvent(id, dataProviderEvent, Log);

            Log.DebugFormat("Data Provider ({dataProviderName}) is created (id = {dataProviderId})",
                dataProvider.Name, id);

            // Created uses the bare id string as the Location value and also returns the id as the
            // response body.
            return Created(id.ToString(), id);
        }
    }

    /// <summary>
    /// Updates existing Data provider.
    /// </summary>
    /// <param name="dataProviderId">Data provider identifier</param>
    /// <param name="dataProvider">Data provider definition</param>
    /// <response code="200">Data provider updated OK</response>
    /// <response code="400">Bad request.</response>
    /// <response code="404">Data provider not found.</response>
    /// <response code="422">Unprocessible request.</response>
    /// <response code="500">Server error</response>
    [HttpPut]
    [Route("{dataProviderId}")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult> Update([FromRoute] Guid dataProviderId, [FromBody] DataProvider? dataProvider)
    {
        // Same early 400 as Create, with the ls_DataProvider_Update_Null key; nothing is stored or
        // routed.
        if (dataProvider == null)
        {
            Log.Error($"Data provider is null and can't be updated");
            return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest,
                "ls_DataProvider_Update_Null");
        }

        using (Log.TraceBegin())
        {
            // The route id overwrites any Id in the body, so the stored row and the routed event
            // both use the id from the URL.
            dataProvider.Id = dataProviderId;
            dataProvider.ModifiedBy = CurrentUserId();
            await _dataProviderRepository.Update(dataProvider);

            var dataProviderEvent = new DataProviderEvent(CrudEventType.Update, dataProvider.Id);
            await _locationServiceClient.RouteEvent(dataProviderId, dataProviderEvent, Log);

            Log.DebugFormat("Data provider {dataProviderName} is updated", dataProvider.Name);

            // Responds with 204 No Content and no body.
            return StatusCode(HttpStatusCode.NoContent);
        }
    }

    /// <summary>
    /// Deletes one or more Data providers.
    /// </summary>
    /// <param name="ids">Data provider ids</param>
    /// <response code="204">Data provider(s) are deleted.</response>
    /// <response code="400">Bad request.</response>
    /// <response code="422">Unprocessable request.</response>
    /// <response code="500">Server error</response>
    [HttpDelete]
    [Route("deleteRange")]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult> Delete([FromQuery] Guid[] ids)
    {
        using (Log.TraceBegin())
        {
            // A missing or empty ids query yields 400 before the repository is called. Repeated
            // query values bind into the array, for example ids given twice gives two Guids.
            if (ids == null || ids.Length == 0)
            {
                Log.Error($"Data Provider(s) can't be deleted due to empty ids collection");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest,
                    "ls_DataProvider_Delete_EmptyIds");
            }

            // DeleteRange returns a success flag together with the ids of locations that were
            // removed along with the providers.
            var deletionResult = await _dataProviderRepository.DeleteRange(ids);
            if (deletionResult.DeletionSuccess)
            {
                Log.DebugFormat("Data provider(s) {dataProviderIds} deleted", string.Join(',', ids));

                // One event carries every deleted provider id, so it is routed under Guid.Empty
                // instead of a single provider id. Its exceptions are not caught and propagate out
                // of the action.
                var dataProviderEvent = new DataProviderEvent(CrudEventType.Delete, ids);
                await _locationServiceClient.RouteEvent(Guid.Empty, dataProviderEvent, Log);

                var publishTasks = new List<Task>();
                Log.DebugFormat(
                    "Location(s) {locationIds} deleted via Data provider(s) {dataProviderIds} deletion",
                    string.Join(',', deletionResult.DeletedLocationIds), string.Join(',', ids));
                // The location event lists the cascaded location ids and the provider ids whose
                // deletion caused them.
                var locationEvent =
                    new LocationEvent(CrudEventType.Delete, deletionResult.DeletedLocationIds, ids);

                publishTasks.Add(_locationServiceClient.RouteEvent(Guid.Empty, locationEvent, Log));

                // Only the location event is guarded. A failure to publish it is logged and the
                // request still returns 204, because the providers are already deleted at this
                // point.
                try
                {
                    // Wait for all tasks to complete.
                    await Task.WhenAll(publishTasks);
                }
                catch (Exception ex)
                {
                    Log.Error($"Data Provider Delete Location events can't be published", ex);
                }

                return StatusCode(HttpStatusCode.NoContent);
            }

            Log.DebugFormat("Data provider(s) {dataProviderIds} not deleted", string.Join(',', ids));

            // When the repository reports no success, the action returns 422 with no body and
            // routes no events.
            return StatusCode(HttpStatusCode.UnprocessableEntity);
        }
    }

    /// <summary>
    /// Gets all data providers with credentials.
    /// </summary>
    /// <response code="200">Returns all data providers with credentials.</response>
    /// <response code="204">No data provider added yet.</response>
    /// <response code="422">Unprocessible request.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<IEnumerable<DataProviderDetails>>> GetAll()
    {
        using (Log.TraceBegin())
        {
            // A null or empty result returns 204 instead of an empty list.
            var dataProviders = await _dataProviderRepository.GetAll(false);
            if (dataProviders.IsNullOrEmpty())
            {
                return StatusCode(HttpStatusCode.NoContent);
            }

            //Hide sensitive information from output
            var credentials = dataProviders.Select(dataProvider => dataProvider.Credentials);
            // Every credential of every provider is replaced in its map by a record copy whose
            // Secret is null, so list responses carry no secrets; Key and the other fields are
            // kept.
            foreach (var credential in credentials)
            {
                foreach (var singleCredential in credential)
                {
                    credential[singleCredential.Key] = singleCredential.Value with { Secret = null };
                }
            }

            // User info is gathered once for all providers and passed to each mapping call, so
            // creator and modifier names come from this single list.
            var userInfoList = GetAllUserInfo(dataProviders);
            // List items get a null webhook URL; only the single-provider Get looks one up.
            var pagedResult =
                dataProviders.Select(dataProvider =>
                        GetDataProviderDetails(dataProvider, null, userInfoList)
                    )
                    .ToList();

            Log.Debug($"Retrieved all data providers");

            return Ok(pagedResult);
        }
    }


    /// <summary>
    /// Gets single Data provider.
    /// </summary>
    /// <response code="200">Returns single data provider.</response>
    /// <response code="404">Data provider not found.</response>
    /// <response code="422">Unprocessible request.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("{dataProviderId}")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<DataProviderDetails>> Get(Guid dataProviderId)
    {
        using (Log.TraceBegin())
        {
            // A provider that does not exist yields 404 with the ls_DataProvider_Get_NotFound key
            // and a message naming the id.
            var dataProvider = await _dataProviderRepository.GetById(dataProviderId);
            if (dataProvider == null)
            {
                Log.ErrorFormat("Data provider with ID: {dataProviderId} doesn't exist!", dataProviderId);
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.NotFound,
                    "ls_DataProvider_Get_NotFound", $"Data provider with ID: {dataProviderId} doesn't exist!");
            }

            // Unlike GetAll, only credentials whose type is neither Ingress nor EgressIngress have
            // their Secret blanked. For example, a provider holding an Ingress and an Egress
            // credential returns the Ingress secret and a null Egress secret.
            foreach (var credential in dataProvider.Credentials.Where(credential =>
                         credential.Key is not (CredentialType.Ingress or CredentialType.EgressIngress)))
            {
                dataProvider.Credentials[credential.Key] = credential.Value with { Secret = null };
            }

            // The single provider is wrapped in a list so it can use the same user info lookup
            // that GetAll uses for many providers.
            List<DataProvider> dataProviders = new() { dataProvider };
            var userInfoList = GetAllUserInfo(dataProviders);
            // The URL is looked up by the provider's type, not its id, and becomes WebHookUrl in
            // the response.
            var url = await _dataProviderEndpointsRepository.GetPublicUrl(dataProvider.DataProviderType);
            var detailedResponse = GetDataProviderDetails(dataProvider, url, userInfoList);

            Log.Debug($"Retrieved a data provider");

            return Ok(detailedResponse);
        }
    }

    /// <summary>
    /// Tests connection for Data provider.
    /// </summary>
    /// <param name="dataProviderIds">Data provider identifiers</param>
    /// <param name="token">Request cancellation token</param>
    /// <response code="200">Connection test has been initiated.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("test")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<IEnumerable<ConnectionStatus>>> TestConnection(Guid[] dataProviderIds,
        CancellationToken token)
    {
        // A null or empty id array returns 400 with the ls_DataProvider_Test_EmptyIds key before
        // any adapter call.
        if (dataProviderIds == null || dataProviderIds.Length == 0)
        {
            Log.Error($"Data provider Ids are not given");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "ls_DataProvider_Test_EmptyIds");
        }

        using (Log.TraceBegin())
        {
            // The ids are copied into a list and the request token is passed along, so an aborted
            // request can cancel the test; the adapter's statuses are returned unchanged.
            var result = await _locationDataAdapter.TestConnection(dataProviderIds.ToList(), token);
            return Ok(result);
        }
    }

    /// <summary>
    /// Refresh AccessPoints for Data provider.
    /// </summary>
    /// <param name="floorIds">FloorIds of the Data Provider</param>
    /// <param name="token">Request cancellation token</param>
    [HttpGet]
    [Route("refreshAccessPoints")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<List<AccessPoint>>> RefreshAccessPoints(Guid[] floorIds,
        CancellationToken token)
    {
        // Only null is rejected, so an empty array still reaches the importer. The error key is
        // the same one TestConnection uses.
        if (floorIds == null)
        {
            Log.Error($"Floor Ids are not given");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "ls_DataProvider_Test_EmptyIds");
        }

        using (Log.TraceBegin())
        {
            // The floor ids are passed with a true flag, the caller's user id and the request
            // token; the importer's access point list is returned as is.
            var result = await _accessPointImporter.UpdateChangedAccessPoints(floorIds, true, CurrentUserId(), token);
            return Ok(result);
        }
    }

    /// <summary>
    /// Gets Data provider hierarchy.
    /// </summary>
    /// <param name="dataProviderId">Data provider identifier</param>
    /// <param name="token">Request cancellation token</param>
    /// <response code="200">Data provider hierarchy.</response>
    /// <response code="404">Data provider not found.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("{dataProviderId}/hierarchy")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<Map>> GetMapHierarchy(Guid dataProviderId, CancellationToken token)
    {
        using (Log.TraceBegin())
        {
            // The adapter's map is returned with 200 as received; this action adds no check of its
            // own for an unknown provider.
            var response = await _locationDataAdapter.GetMapHierarchy(dataProviderId, token);
            return Ok(response);
        }
    }

    /// <summary>
    /// Gets Floor image.
    /// </summary>
    /// <param name="dataProviderId">Data provider identifier</param>
    /// <param name="incomingId">Floor Incoming Id</param>
    /// <param name="token">Request token</param>
    /// <param name="outgoingId">Output Floor Id</param>
    /// <response code="200">Floor image.</response>
    /// <response code="404">Floor not found.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("{dataProviderId}/floorimage")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult> GetFloorImage([FromRoute] Guid dataProviderId, [FromQuery] string incomingId,
        CancellationToken token, [FromQuery] string outgoingId = "")
    {
        using (Log.TraceBegin())
        {
            // The adapter returns the image as a byte array, which is wrapped in a MemoryStream
            // over those bytes. When outgoingId is omitted, it defaults to an empty string in the
            // floor reference.
            var memoryStream = new MemoryStream(
                await _locationDataAdapter.GetFloorImage(
                    new FloorReference { IncomingId = incomingId, OutgoingId = outgoingId }, dataProviderId,
                    token));
            // The image is sent as application/octet-stream, so clients receive raw bytes with no
            // image media type. The stream is not disposed here because FileStreamResult disposes
            // it after writing the response.
            return new FileStreamResult(memoryStream, "application/octet-stream");
        }
    }

    /// <summary>
    /// Regenerate Callback Credentials.
    /// </summary>
    /// <param name="dataProviderId">Data provider identifier</param>
    /// <param name="update">Update input</param>
    /// <param name="token">Request token</param>
    /// <response code="200">Credentials updated.</response>
    /// <response code="404">DataProvider not found.</response>
    /// <response code="500">Server error</response>
    [HttpPut]
    [Route("{dataProviderId}/regenerate")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<List<DataProviderCredential>>> RegenerateCredentials(
        [FromRoute] Guid dataProviderId, [FromBody] DataProviderCredentialUpdate? update, CancellationToken token)
    {
        using (Log.TraceBegin())
        {
            List<DataProviderCredential> response;

            // With a body, the provider is loaded, one credential change is applied in memory, and
            // the whole provider is passed to the repository. Without a body, the repository
            // regenerates credentials from the id alone.
            if (update != null)
            {
                var dataProvider = await _dataProviderRepository.GetById(dataProviderId, token);

                // A missing provider returns the same 404 code and message that an empty
                // regeneration result produces.
                if (dataProvider == null)
                {
                    Log.ErrorFormat("Data provider with ID: {0} doesn't contain IngressCredentials!",
                        dataProviderId);
                    return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.NotFound,
                        "ls_DataProvider_Regenerate_CredentialsNotFound",
                        $"Data provider with ID: {dataProviderId} doesn't contain IngressCredentials!");
                }

                UpdateDataProviderCredentials(dataProvider, update);
                response = await _dataProviderRepository.RegenerateCredentials(dataProvider, token);
            }
            else
            {
                response = await _dataProviderRepository.RegenerateCredentials(dataProviderId, token);
            }

            // An empty credential list from either path is reported as 404, and no update event is
            // routed.
            if (response.Count == 0)
            {
                Log.ErrorFormat("Data provider with ID: {0} doesn't contain IngressCredentials!",
                    dataProviderId);
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.NotFound,
                    "ls_DataProvider_Regenerate_CredentialsNotFound",
                    $"Data provider with ID: {dataProviderId} doesn't contain IngressCredentials!");
            }

            // The update event is routed only after credentials were regenerated and found
            // non-empty.
            var dataProviderEvent = new DataProviderEvent(CrudEventType.Update, dataProviderId);
            await _locationServiceClient.RouteEvent(dataProviderId, dataProviderEvent, Log);

            Log.DebugFormat("Data provider with ID: {DataProviderId} is updated", dataProviderId);

            return Ok(response);
        }
    }

    /// <summary>
    /// Gets data provider type status.
    /// </summary>
    /// <response code="200">Data provider type status.</response>
    /// <response code="500">Server error</response>
    [HttpGet]
    [Route("dataProviderTypeStatus")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
    public async Task<ActionResult<Dictionary<DataProviderType, Status>>> GetDataProviderTypeStatus()
    {
        using (Log.TraceBegin())
        {
            // Each provider type returned with its public URL is mapped to a status: a null or
            // empty URL gives Preview, and any non-empty URL gives Development.
            var urls = await _dataProviderEndpointsRepository.GetAllPublicUrls();

            var response = urls.ToDictionary(url => url.Key,
                url => string.IsNullOrEmpty(url.Value) ? Status.Preview : Status.Development);

            return Ok(response);
        }
    }

    /// <summary>
    /// Applies one credential change to the loaded provider's map. It creates a credential of the
    /// requested type when none exists and otherwise replaces the existing one with an updated
    /// copy.
    /// </summary>
    private void UpdateDataProviderCredentials(DataProvider dataProvider,
        DataProviderCredentialUpdate update)
    {
        // The user id and timestamp are read once, so a new credential gets identical CreatedDate
        // and ValidFrom values and the same user as creator and modifier.
        var currentUserId = CurrentUserId();
        var currentTime = DateTime.UtcNow;
        // Only a newly built credential receives CreatedBy and CreatedDate; an existing
        // credential's copy keeps its original creation fields.
        if (!dataProvider.Credentials.TryGetValue(update.CredentialType,
                out var dataProviderCredential))
        {
            dataProviderCredential =
                new DataProviderCredential(update.CredentialType, update.Key, update.Secret)
                {
                    CreatedBy = currentUserId,
                    CreatedDate = currentTime
                };
        }
        else
        {
            // The `with` makes a copy carrying the new Key and Secret, so the record held in the
            // loaded provider is left untouched until the assignment below replaces it.
            dataProviderCredential = dataProviderCredential with { Key = update.Key, Secret = update.Secret };
        }

        // These fields are set after both branches so either path carries the current modifier and
        // validity start. The assignment below then adds the entry or replaces the old one under
        // the same credential type key.
        dataProviderCredential.ModifiedBy = currentUserId;
        dataProviderCredential.ValidFrom = currentTime;
        dataProvider.Credentials[update.CredentialType] = dataProviderCredential;
    }

    /// <summary>
    /// Builds the response object from stored fields. Credentials are passed through as the caller
    /// left them, already masked. Creator and modifier names are resolved against the preloaded
    /// user info list, and webHookUrl may be null.
    /// </summary>
    private static DataProviderDetails GetDataProviderDetails(DataProvider dataProvider, string? webHookUrl,
        IList<UserInfoData> userInfoList)
    {
        return new DataProviderDetails(dataProvider.Name,
            dataProvider.Description,
            dataProvider.DataProviderType,
            dataProvider.Url,
            dataProvider.Credentials)
        {
            CreatedByName = FindUserInfoByUserId(dataProvider.CreatedBy, userInfoList),
            ModifiedByName = FindUserInfoByUserId(dataProvider.ModifiedBy, userInfoList),
            CreatedBy = dataProvider.CreatedBy,
            ModifiedBy = dataProvider.ModifiedBy,
            CreatedDate = dataProvider.CreatedDate,
            ValidFrom = dataProvider.ValidFrom,
            WebHookUrl = webHookUrl,
            Id = dataProvider.Id
        };
    }
}
