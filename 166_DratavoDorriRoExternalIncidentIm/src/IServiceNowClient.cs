/*
 * Low-level calls against one ServiceNow instance, each naming the instance explicitly. The two
 * token methods take a client id and secret and return an OAuthToken. Every other method takes a
 * bearer token instead, so a caller needs a token before touching tables, attachments, the version
 * endpoint or batches.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    internal interface IServiceNowClient
    {
        Task<string> CreateTableRecord(string snInstance, string table, string bearerToken, ServiceNowTableRecord record);
        /// <summary>
        /// Generic over any ServiceNowTableRecord subtype. The trailing field names are params, so
        /// callers may pass none.
        /// </summary>
        Task<IReadOnlyCollection<T>> QueryTable<T>(string snInstance, string table, string bearerToken, string query, int limit, params string[] fields) where T : ServiceNowTableRecord;
        Task<AttachmentRecord> UploadFileAttachment(string snInstance, string table, string bearerToken, string sysId, string fileName, Stream fileStream);
        Task<OAuthToken> GetAuthTokenUsingClientCredentials(string snInstance, string clientId, string clientSecret);
        Task<OAuthToken> GetAuthTokenUsingClientCredentialsCached(string snInstance, string clientId, string clientSecret);
        Task<DorriRoAppVersionResponse> GetDorriRoAppVersion(string snInstance, string bearerToken);
        Task ExecuteBatch(string snInstance, string bearerToken, IReadOnlyCollection<BatchOperation> batchOperations);
    }
}
