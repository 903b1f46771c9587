/*
 * The XIQ operations the location adapters call. Each operation builds its relative path and query
 * string, then SendAsync sends it over the shared _httpClient (whose BaseAddress and bearer token
 * the factory set), runs the PrepareRequestAsync hooks and ProcessResponseAsync (which turns an
 * error status into an ExtremeBusinessLogicException), and reads the 200 body as the result.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

using System = global::System;

/// <summary>Client for Extreme Cloud IQ — Xiq.API</summary>
[global::System.CodeDom.Compiler.GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
internal partial class ExtremeServiceClient : global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
{
    private System.Net.Http.HttpClient _httpClient;

    public ExtremeServiceClient(System.Net.Http.HttpClient httpClient, global::Microsoft.Extensions.Logging.ILogger logger) : base(logger)
    {
        _httpClient = httpClient;
    }

    /// <summary>Login and create a session; returns the access_token.</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginResponse> LoginAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginRequest body, System.Threading.CancellationToken cancellationToken = default)
    {
        if (body == null)
            throw new System.ArgumentNullException("body");

        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("login");
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginResponse>("POST", urlBuilder_, body, cancellationToken);
    }

    /// <summary>List floors</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order, System.Threading.CancellationToken cancellationToken = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("locations/floor");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "name", name);
        AppendQuery(urlBuilder_, "order", order);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqFloor>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>Get location tree</summary>
    public virtual System.Threading.Tasks.Task<System.Collections.Generic.List<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation>> GetLocationTreeAsync(long? parentId, bool? expandChildren, System.Threading.CancellationToken cancellationToken = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("locations/tree");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "parentId", parentId);
        AppendQuery(urlBuilder_, "expandChildren", expandChildren);
        urlBuilder_.Length--;
        return SendAsync<System.Collections.Generic.List<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation>>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>List the maps (images) of a floor</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqLocationTreeMap> GetLocationMapsListAsync(int? page = null, int? limit = null, long? floorId = null, bool? maps = null, System.Threading.CancellationToken ct = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("locations/tree/maps");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "floorId", floorId);
        AppendQuery(urlBuilder_, "maps", maps);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqLocationTreeMap>("GET", urlBuilder_, null, ct);
    }

    /// <summary>List the devices placed on a location, with their map coordinates</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqLocationTreeDevice> GetLocationDevicesListAsync(int? page, int? limit, long? locationId, bool? expandChildren, System.Threading.CancellationToken cancellationToken = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("locations/tree/devices");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "locationId", locationId);
        AppendQuery(urlBuilder_, "expandChildren", expandChildren);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqLocationTreeDevice>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>List devices</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqDevice> ListDevicesAsync(int? page = null, int? limit = null, long? locationId = null, System.Threading.CancellationToken ct = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("devices");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "locationId", locationId);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqDevice>("GET", urlBuilder_, null, ct);
    }

    /// <summary>List the radio information of devices</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqRadioEntity> ListDevicesRadioInformationAsync(int? page, int? limit, System.Collections.Generic.IEnumerable<long> deviceIds, bool? includeDisabledRadio, System.Threading.CancellationToken cancellationToken = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("devices/radio-information");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "deviceIds", deviceIds);
        AppendQuery(urlBuilder_, "includeDisabledRadio", includeDisabledRadio);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqRadioEntity>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>List active clients</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqClient> ListActiveClientsAsync(System.Collections.Generic.IEnumerable<long> location_id = null, int? page = null, int? limit = null, System.Collections.Generic.IEnumerable<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqClientView> view = null, System.Threading.CancellationToken cancellationToken = default)
    {
        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("clients/active");
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "locationIds", location_id);
        AppendQuery(urlBuilder_, "page", page);
        AppendQuery(urlBuilder_, "limit", limit);
        AppendQuery(urlBuilder_, "views", view);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqClient>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>Get a client by MAC address</summary>
    public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqClient> GetClientByMacAsync(string clientMac, System.Collections.Generic.IEnumerable<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqClientView> views = null, System.Collections.Generic.IEnumerable<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqClientField> fields = null, System.Threading.CancellationToken cancellationToken = default)
    {
        if (clientMac == null)
            throw new System.ArgumentNullException("clientMac");

        var urlBuilder_ = new System.Text.StringBuilder();
        urlBuilder_.Append("clients/byMac/");
        urlBuilder_.Append(System.Uri.EscapeDataString(ConvertToString(clientMac, System.Globalization.CultureInfo.InvariantCulture)));
        urlBuilder_.Append('?');
        AppendQuery(urlBuilder_, "views", views);
        AppendQuery(urlBuilder_, "fields", fields);
        urlBuilder_.Length--;
        return SendAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqClient>("GET", urlBuilder_, null, cancellationToken);
    }

    /// <summary>
    /// Appends "name=value&amp;" for a set value, one pair per item for a sequence, nothing for null.
    /// </summary>
    private static void AppendQuery(System.Text.StringBuilder urlBuilder_, string name, object value)
    {
        if (value == null)
            return;
        var values_ = value is System.Collections.IEnumerable items_ && value is not string
            ? System.Linq.Enumerable.Cast<object>(items_)
            : new[] { value };
        foreach (var item_ in values_)
        {
            urlBuilder_.Append(System.Uri.EscapeDataString(name)).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(item_, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
        }
    }

    private async System.Threading.Tasks.Task<T> SendAsync<T>(string method, System.Text.StringBuilder urlBuilder_, object body, System.Threading.CancellationToken cancellationToken)
    {
        var client_ = _httpClient;
        using (var request_ = new System.Net.Http.HttpRequestMessage())
        {
            if (body != null)
            {
                var json_ = System.Text.Json.JsonSerializer.Serialize(body, JsonSerializerSettings);
                var content_ = new System.Net.Http.StringContent(json_);
                content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
            }
            request_.Method = new System.Net.Http.HttpMethod(method);
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

            using (var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
            {
                var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                var status_ = (int)response_.StatusCode;
                if (status_ == 200)
                {
                    var objectResponse_ = await ReadObjectResponseAsync<T>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    return objectResponse_.Object;
                }
                else
                {
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                }
            }
        }
    }

    protected struct ObjectResponseResult<T>
    {
        public ObjectResponseResult(T responseObject, string responseText)
        {
            this.Object = responseObject;
            this.Text = responseText;
        }

        public T Object { get; }

        public string Text { get; }
    }

    protected virtual async System.Threading.Tasks.Task<ObjectResponseResult<T>> ReadObjectResponseAsync<T>(System.Net.Http.HttpResponseMessage response, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IEnumerable<string>> headers, System.Threading.CancellationToken cancellationToken)
    {
        if (response == null || response.Content == null)
        {
            return new ObjectResponseResult<T>(default(T), string.Empty);
        }

        try
        {
            using (var responseStream_ = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            {
                var typedBody = await System.Text.Json.JsonSerializer.DeserializeAsync<T>(responseStream_, JsonSerializerSettings, cancellationToken).ConfigureAwait(false);
                return new ObjectResponseResult<T>(typedBody, string.Empty);
            }
        }
        catch (System.Text.Json.JsonException exception)
        {
            var message = "Could not deserialize the response body stream as " + typeof(T).FullName + ".";
            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException(message, (int)response.StatusCode, string.Empty, headers, exception);
        }
    }

    private static string ConvertToString(object value, System.Globalization.CultureInfo cultureInfo)
    {
        if (value == null)
        {
            return "";
        }

        if (value is System.Enum)
        {
            var name = System.Enum.GetName(value.GetType(), value);
            if (name != null)
            {
                var field = System.Reflection.IntrospectionExtensions.GetTypeInfo(value.GetType()).GetDeclaredField(name);
                if (field != null)
                {
                    var attribute = System.Reflection.CustomAttributeExtensions.GetCustomAttribute(field, typeof(System.Runtime.Serialization.EnumMemberAttribute))
                        as System.Runtime.Serialization.EnumMemberAttribute;
                    if (attribute != null)
                    {
                        return attribute.Value != null ? attribute.Value : name;
                    }
                }

                var converted = System.Convert.ToString(System.Convert.ChangeType(value, System.Enum.GetUnderlyingType(value.GetType()), cultureInfo));
                return converted == null ? string.Empty : converted;
            }
        }
        else if (value is bool)
        {
            return System.Convert.ToString((bool)value, cultureInfo).ToLowerInvariant();
        }

        var result = System.Convert.ToString(value, cultureInfo);
        return result == null ? "" : result;
    }
}
