using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Search;
using System.Net.Http;
using System.Web.Http.Description;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for record search information.
    /// </summary>
    [RoutePrefix("search")]
    [Authorize]
    public interface ISearchController
    {
        /// <summary>
        /// Provides all the search record set statuses.
        /// </summary>
        /// <param name="dataRetrievalSkipTake">Optional parameters to control the pagination returned data.</param>
        /// <returns>All the search record set statuses.</returns>
        [HttpGet]
        [Route("index")]
        [ResponseType(typeof(SearchEngineStatus[]))]
        SearchEngineStatus[] GetStatus([FromUri]DataRetrievalOptionsSkipTakeOnly dataRetrievalSkipTake = null);

        /// <summary>
        /// Starts an incremental search index synchronization.
        /// </summary>
        /// <remarks>No data will be returned until the incremental search index synchronization has started. </remarks>
        /// <returns>The search server endpoint's status.</returns>
        /// <response code="204">An incremental search index synchronization is running or previously started.</response>
        /// <response code="403">DeviceRights.SearchIndex access rights are required to perform the request.</response>
        /// <response code="500">An operational error occurred. This error can be returned by an invalid request.</response>
        /// <response code="501">The device search index is disabled.</response>
        [HttpPost]
        [Route("index")]
        SearchEngineStatus StartIncrementalSync();

        /// <summary>
        /// Executes an Elasticsearch GET request on the MobiControl search index.
        /// </summary>
        /// <param name="elasticSearchRequest">Object containing the required properties to process the request.</param>
        /// <returns>An HTTP Response message with the Elasticsearch REST API result.</returns>
        /// <remarks>No data will be returned until the status for the requested search collection is retrieved.</remarks>
        /// <response code="204">An incremental search index synchronization is running or previously started.</response>
        /// <response code="403">DeviceRights.SearchIndex access rights are required to perform the request.</response>
        /// <response code="500">An operational error occurred. This error can be returned by an invalid request.</response>
        /// <response code="501">The device search index is disabled.</response>
        [HttpPost]
        [Route("executeRawRequest")]
        [ResponseType(typeof(string))]
        HttpResponseMessage ExecuteRawRequest(ElasticSearchRequest elasticSearchRequest);

        /// <summary>
        /// Starts a full synchronization of the search index.
        /// </summary>
        /// <response code="204">A search engine sync is running or previously started.</response>
        /// <response code="403">DeviceRights.SearchIndex access rights are required to perform the request.</response>
        /// <response code="500">An operational error occurred. This error can be returned by an invalid request.</response>
        /// <response code="501">The device search index is disabled.</response>
        [HttpPost]
        [Route("index/all")]
        void StartFullSync();
    }
}
