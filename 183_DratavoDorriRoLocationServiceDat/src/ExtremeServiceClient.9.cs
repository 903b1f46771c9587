namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

[System.CodeDom.Compiler.GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Partial class with constructor for auto-generated client code.")]
internal partial class ExtremeServiceClient : Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.ExtremeApiClientBase, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
{
    private System.Net.Http.HttpClient _httpClient;

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredQualityIndexResponse> GetWiredQualityIndexAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType? viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket)
    {
        return GetWiredQualityIndexAsync(viewType, startTime, endTime, viewId, forensicBucket, System.Threading.CancellationToken.None);
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredQualityIndexResponse> GetWiredQualityIndexAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType? viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket, System.Threading.CancellationToken cancellationToken)
    {
        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new System.Text.StringBuilder();
                urlBuilder_.Append("copilot/connectivity/wired/quality-index");
                urlBuilder_.Append('?');
                if (viewType != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("viewType")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Append(System.Uri.EscapeDataString("startTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(System.Uri.EscapeDataString("endTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (viewId != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("viewId")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (forensicBucket != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Length--;

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);
                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = ((int)response_.StatusCode).ToString();
                    if (status_ == "401")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "400")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "500")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "200")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredQualityIndexResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareByLocationResponse> GetWiredHardwareByLocationAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType? viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket forensicBucket)
    {
        return GetWiredHardwareByLocationAsync(viewType, startTime, endTime, viewId, forensicBucket, System.Threading.CancellationToken.None);
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareByLocationResponse> GetWiredHardwareByLocationAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType? viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket forensicBucket, System.Threading.CancellationToken cancellationToken)
    {
        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new System.Text.StringBuilder();
                urlBuilder_.Append("copilot/connectivity/wired/locations/hardware");
                urlBuilder_.Append('?');
                if (viewType != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("viewType")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Append(System.Uri.EscapeDataString("startTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(System.Uri.EscapeDataString("endTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (viewId != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("viewId")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Length--;

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);
                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = ((int)response_.StatusCode).ToString();
                    if (status_ == "401")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "400")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "500")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "200")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareByLocationResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareResponse> GetWiredHardwareAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket forensicBucket)
    {
        return GetWiredHardwareAsync(viewType, startTime, endTime, viewId, forensicBucket, System.Threading.CancellationToken.None);
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareResponse> GetWiredHardwareAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType viewType, long startTime, long endTime, string viewId, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket forensicBucket, System.Threading.CancellationToken cancellationToken)
    {
        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new System.Net.Http.HttpRequestMessage())
            {
                request_.Method = new System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new System.Text.StringBuilder();
                urlBuilder_.Append("copilot/connectivity/wired/hardware");
                urlBuilder_.Append('?');
                urlBuilder_.Append(System.Uri.EscapeDataString("viewType")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(System.Uri.EscapeDataString("startTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(System.Uri.EscapeDataString("endTime")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (viewId != null)
                {
                    urlBuilder_.Append(System.Uri.EscapeDataString("viewId")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Length--;

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);
                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = ((int)response_.StatusCode).ToString();
                    if (status_ == "401")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "400")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "500")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    if (status_ == "200")
                    {
                        var objectResponse_ = await this.ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredHardwareResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                    }
                }
                finally
                {
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <returns>Success</returns>
    /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqConnectivityExperienceData> GetWiredConnectivityExperienceAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWiredViewType viewType, long startTime, long endTime, int? page, int? limit, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortField? sortField, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder)
    {
        return GetWiredConnectivityExperienceAsync(viewType, startTime, endTime, page, limit, sortField, sortOrder, System.Threading.CancellationToken.None);
    }
}
