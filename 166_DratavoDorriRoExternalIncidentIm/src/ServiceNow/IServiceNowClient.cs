using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow
{
    /// <summary>
    /// Calls a ServiceNow Endpoint.
    /// </summary>
    internal interface IServiceNowClient
    {
        /// <summary>
        /// Create a ServiceNow record record.
        /// </summary>
        /// <param name="snInstance">ServiceNow instance hostname.</param>
        /// <param name="table">The target table name.</param>
        /// <param name="bearerToken">OAuth Access Token.</param>
        /// <param name="record">The record to be inserted.</param>
        /// <returns>The newly created record id [sys_id].</returns>
        Task<string> CreateTableRecord(string snInstance, string table, string bearerToken,
            ServiceNowTableRecord record);

        /// <summary>
        /// Queries the table with the given conditions.
        /// </summary>
        /// <param name="snInstance">The ServiceNow instance</param>
        /// <param name="table">The table name to filter from.</param>
        /// <param name="bearerToken">The bearer token</param>
        /// <param name="query">The Query</param>
        /// <param name="limit">The result set limit</param>
        /// <param name="fields">The fields to query</param>
        Task<IReadOnlyCollection<T>> QueryTable<T>(string snInstance, string table, string bearerToken,
            string query, int limit, params string[] fields)
            where T: ServiceNowTableRecord;

        /// <summary>
        ///  Uploads a record file.
        /// </summary>
        /// <param name="snInstance">ServiceNow instance hostname.</param>
        /// <param name="table">The attachment target table name.</param>
        /// <param name="bearerToken">OAuth Access Token.</param>
        /// <param name="sysId">The target table record Id.</param>
        /// <param name="fileName">File Name.</param>
        /// <param name="fileStream">File Stream</param>
        /// <returns>The new attachment record.</returns>
        Task<AttachmentRecord> UploadFileAttachment(string snInstance, string table, string bearerToken, string sysId,
            string fileName, Stream fileStream);

        /// <summary>
        /// Fires a request to grab a token via Client Credentials.
        /// </summary>
        /// <param name="snInstance">ServiceNow Instance.</param>
        /// <param name="clientId">OAuth Client Id.</param>
        /// <param name="clientSecret">OAuth Client Secret.</param>
        Task<OAuthToken> GetAuthTokenUsingClientCredentials(string snInstance,
            string clientId, string clientSecret);

        /// <summary>
        /// Fires a request to grab a token via Client Credentials.
        /// </summary>
        /// <param name="snInstance">ServiceNow Instance.</param>
        /// <param name="clientId">OAuth Client Id.</param>
        /// <param name="clientSecret">OAuth Client Secret.</param>
        Task<OAuthToken> GetAuthTokenUsingClientCredentialsCached(string snInstance,
            string clientId, string clientSecret);

        /// <summary>
        /// Returns the DorriRo App version for ServiceNow.
        /// </summary>
        /// <param name="snInstance">ServiceNow instance</param>
        /// <param name="bearerToken">OAuth Access Token.</param>
        Task<DorriRoAppVersionResponse> GetDorriRoAppVersion(string snInstance, string bearerToken);

        /// <summary>
        /// Executes a ServiceNow Batch API call.
        /// </summary>
        /// <param name="snInstance">ServiceNow instance</param>
        /// <param name="bearerToken">OAuth Access Token.</param>
        /// <param name="batchOperations">Batch operations to be performed.</param>
        Task ExecuteBatch(string snInstance, string bearerToken, IReadOnlyCollection<BatchOperation> batchOperations);
    }
}
