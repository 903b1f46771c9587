namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Partial class with constructor for auto-generated client code.")]
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        private System.Net.Http.HttpClient _httpClient;

        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencySpeedDuplexStatsResponse> GetPortEfficiencySpeedDuplexStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken)
        {
            if (anomalyId == null)
                throw new global::System.ArgumentNullException("anomalyId");

            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("copilot/anomalies/port-efficiency/speed-duplex-stats?");
            urlBuilder_.Append(global::System.Uri.EscapeDataString("anomalyId") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(anomalyId, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
            urlBuilder_.Length--;

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencySpeedDuplexStatsResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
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

        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPoeFlappingStatsResponse> GetPoeFlappingStatsAsync(string anomalyId)
        {
            return GetPoeFlappingStatsAsync(anomalyId, global::System.Threading.CancellationToken.None);
        }

        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPoeFlappingStatsResponse> GetPoeFlappingStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken)
        {
            if (anomalyId == null)
                throw new global::System.ArgumentNullException("anomalyId");

            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("copilot/anomalies/poeflapping/stats?");
            urlBuilder_.Append(global::System.Uri.EscapeDataString("anomalyId") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(anomalyId, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
            urlBuilder_.Length--;

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPoeFlappingStatsResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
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

        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomaliesNotificationsResponse> GetAnomaliesNotificationsAsync()
        {
            return GetAnomaliesNotificationsAsync(global::System.Threading.CancellationToken.None);
        }

        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomaliesNotificationsResponse> GetAnomaliesNotificationsAsync(global::System.Threading.CancellationToken cancellationToken)
        {
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("copilot/anomalies/notifications");

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomaliesNotificationsResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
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

        /// <summary>
        /// Retrieve a page of anomalies (optionally filtered by anomaly type) with location data.
        /// </summary>
        /// <returns>Successful operation</returns>
        /// <exception cref="ApiException{XiqError}">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCopilotPagedXiqAnomalyLocationEntity> ListAnomalyLocationsAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalyType? anomalyType, int? page, int? limit, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalySortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder, bool? excludeMuted)
        {
            return ListAnomalyLocationsAsync(anomalyType, page, limit, sortField, sortOrder, excludeMuted, global::System.Threading.CancellationToken.None);
        }
    }
}
