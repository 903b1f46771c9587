using System.Net;
using System.Net.Http.Headers;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

/// <summary>
/// Talks to a ServiceNow instance over its REST API (table, attachment, batch and the DorriRo
/// scoped application's endpoints) with OAuth client-credential tokens. The instance is the host
/// (and port) of the configured server URL, reached over <see cref="Scheme"/>.
/// </summary>
internal sealed class ServiceNowClient(IDistributedCache cache) : IServiceNowClient
{
    private static readonly HttpClient Http = new();

    /// <summary>
    /// The scheme the instance is reached over; ServiceNow instances answer over https.
    /// </summary>
    public string Scheme { get; init; } = Uri.UriSchemeHttps;

    public async Task<string> CreateTableRecord(string snInstance, string table, string bearerToken, ServiceNowTableRecord record)
    {
        using var request = Request(HttpMethod.Post, snInstance, $"/api/now/{Constants.TableApiVer}/table/{table}?sysparm_fields=sys_id", bearerToken);
        request.Content = new StringContent(JsonConvert.SerializeObject(record), System.Text.Encoding.UTF8, "application/json");
        return (await Send<ServiceNowResult<ServiceNowTableRecord>>(request)).Result.SysId;
    }

    public async Task<IReadOnlyCollection<T>> QueryTable<T>(string snInstance, string table, string bearerToken, string query, int limit, params string[] fields)
        where T : ServiceNowTableRecord
    {
        var path = $"/api/now/{Constants.TableApiVer}/table/{table}?sysparm_query={Uri.EscapeDataString(query ?? string.Empty)}&sysparm_limit={limit}";
        if (fields is { Length: > 0 })
        {
            path += $"&sysparm_fields={Uri.EscapeDataString(string.Join(",", fields))}";
        }

        using var request = Request(HttpMethod.Get, snInstance, path, bearerToken);
        return (await Send<ServiceNowResultArray<T>>(request)).Result;
    }

    public async Task<AttachmentRecord> UploadFileAttachment(string snInstance, string table, string bearerToken, string sysId, string fileName, Stream fileStream)
    {
        var path = $"/api/now/{Constants.AttachmentApiVer}/attachment/file?table_name={Uri.EscapeDataString(table)}&table_sys_id={Uri.EscapeDataString(sysId)}&file_name={Uri.EscapeDataString(fileName)}";
        using var request = Request(HttpMethod.Post, snInstance, path, bearerToken);
        request.Content = new StreamContent(fileStream);
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return (await Send<ServiceNowResult<AttachmentRecord>>(request)).Result;
    }

    /// <summary>
    /// Null when the instance refuses the credentials.
    /// </summary>
    public async Task<OAuthToken> GetAuthTokenUsingClientCredentials(string snInstance, string clientId, string clientSecret)
    {
        using var request = Request(HttpMethod.Post, snInstance, "/oauth_token.do", null);
        request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = clientId,
            ["client_secret"] = clientSecret
        });
        using var response = await Http.SendAsync(request);
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.BadRequest)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        var token = JsonConvert.DeserializeObject<OAuthTokenResponse>(await response.Content.ReadAsStringAsync());
        return new OAuthToken
        {
            AccessToken = token.AccessToken,
            Scope = token.Scope,
            ExpiresAt = DateTime.UtcNow.AddSeconds(int.Parse(token.ExpiresIn, System.Globalization.CultureInfo.InvariantCulture))
        };
    }

    /// <summary>
    /// A token is kept in the distributed cache per instance and client until it expires.
    /// </summary>
    public async Task<OAuthToken> GetAuthTokenUsingClientCredentialsCached(string snInstance, string clientId, string clientSecret)
    {
        var key = $"ServiceNowToken:{snInstance}:{clientId}";
        var cached = await cache.GetClassAsync<OAuthToken>(key);
        if (cached != null && cached.ExpiresAt > DateTime.UtcNow)
        {
            return cached;
        }

        var token = await GetAuthTokenUsingClientCredentials(snInstance, clientId, clientSecret);
        if (token != null)
        {
            await cache.SetClassAsync(key, token, new DistributedCacheEntryOptions { AbsoluteExpiration = token.ExpiresAt });
        }

        return token;
    }

    public async Task<DorriRoAppVersionResponse> GetDorriRoAppVersion(string snInstance, string bearerToken)
    {
        using var request = Request(HttpMethod.Get, snInstance, $"/api/{Constants.EndpointServiceNowAppVersion}", bearerToken);
        return (await Send<ServiceNowResult<DorriRoAppVersionResponse>>(request)).Result;
    }

    /// <summary>
    /// Sends the operations as one batch request; each operation gets the response carrying its
    /// index as id.
    /// </summary>
    public async Task ExecuteBatch(string snInstance, string bearerToken, IReadOnlyCollection<BatchOperation> batchOperations)
    {
        var operations = batchOperations.ToArray();
        var batch = new BatchRequest
        {
            BatchId = Guid.NewGuid().ToString(),
            RestRequests = operations.Select((operation, index) => operation.ToRestRequest(index.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray()
        };

        using var request = Request(HttpMethod.Post, snInstance, $"/api/now/{Constants.BatchApiVer}/batch", bearerToken);
        request.Content = new StringContent(JsonConvert.SerializeObject(batch), System.Text.Encoding.UTF8, "application/json");
        var response = await Send<BatchResponse>(request);
        foreach (var restResponse in response.RestResponses)
        {
            if (int.TryParse(restResponse.Id, out var index) && index >= 0 && index < operations.Length)
            {
                operations[index].ProcessResponse(restResponse);
            }
        }
    }

    private HttpRequestMessage Request(HttpMethod method, string snInstance, string path, string bearerToken)
    {
        var request = new HttpRequestMessage(method, $"{Scheme}://{snInstance}{path}");
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        if (bearerToken != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
        }

        return request;
    }

    private static async Task<T> Send<T>(HttpRequestMessage request)
    {
        using var response = await Http.SendAsync(request);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }
}
