/*
 * Sends alert e-mail subscription and alert rule requests to the REST API and turns each reply
 * into a typed result or an ApiException. Every operation fills a relative path template with its
 * ids, builds an HttpRequestMessage, passes it twice through PrepareRequestAsync, sends it on the
 * shared _httpClient, then passes the response to ProcessResponseAsync before looking at the
 * status code. Update calls serialize their body with System.Text.Json using the _settings.Value
 * options and send it with PUT; reads use GET and deletes use DELETE. Overloads without a token
 * forward to the token-taking overload with CancellationToken.None. Replies of 401, 400 and 500
 * are read as XiqError, 200 is the only success, and every response is disposed before the method
 * returns, while the HttpClient itself is not.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <returns>Success</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertEmailSubscription> UpdateAlertEmailSubscriptionAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateAlertEmailSubscriptionRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Checked before any URL or request is built. Because the method is async, the
            // ArgumentNullException is stored in the returned task and surfaces when the caller
            // awaits it, and nothing is sent.
            if (body == null)
                throw new global::System.ArgumentNullException("body");
            
            // The id is formatted with the invariant culture so the current locale cannot change
            // how the number is written, then escaped and written over the {id} placeholder. For
            // id 42 the relative path becomes alert-subscriptions/emails/42.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("alert-subscriptions/emails/{id}");
            urlBuilder_.Replace("{id}", global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));
            
            // client_ is only an alias for the shared _httpClient. disposeClient_ is never set to
            // true in this method, so the outer finally leaves the client open for later calls.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                // The using block disposes the request and the content attached to it once the
                // response has been handled or an exception has been thrown.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // The body is serialized up front into a string. A serializer exception
                    // therefore escapes before any hook runs or any network traffic happens.
                    var json_ = global::System.Text.Json.JsonSerializer.Serialize(body, _settings.Value);
                    var content_ = new global::System.Net.Http.StringContent(json_);
                    // StringContent starts out as text/plain. This header replaces it with a bare
                    // application/json value that has no charset parameter, while the text itself
                    // is still encoded as UTF-8.
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    // The first hook receives the StringBuilder before it is turned into a string.
                    // Any change a hook makes to urlBuilder_ therefore ends up in the URL, which
                    // is why this call must come before ToString.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts the relative path built above. HttpClient
                    // resolves a relative URI against its BaseAddress, and a hook that writes a
                    // full absolute URL into the builder has that URL used unchanged.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    // The second hook runs after RequestUri is set, so it sees the final URL,
                    // method, headers and content as they will be sent.
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // ResponseHeadersRead makes SendAsync return as soon as the headers arrive,
                    // leaving the body unread on the connection. The response must therefore be
                    // disposed to release the connection. The token covers only the send; the
                    // later string read is given no token.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // disposeResponse_ is never changed after this line, so the finally below
                    // disposes the response on every path, including the throws.
                    var disposeResponse_ = true;
                    try
                    {
                        // Response headers and content headers are merged into one dictionary.
                        // When both have the same name, the content header wins because it is
                        // written second. The same dictionary is attached to every ApiException
                        // thrown below.
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook sees every response before the status is checked, including the
                        // error responses that are turned into exceptions below.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        // The status is compared as a plain int, so only the exact codes listed
                        // below are handled. For example, 404 or 503 fall through to the final
                        // else.
                        var status_ = (int)response_.StatusCode;
                        // For 401 the body is read as XiqError. If nothing could be read as an
                        // object, a plain ApiException is thrown that carries only the raw text.
                        // Otherwise ApiException<XiqError> is thrown, which carries the parsed
                        // error as well.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 400)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 200)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertEmailSubscription>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 reply whose body yields no object is turned into an exception,
                            // so callers never receive a null subscription from this method.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Any other status keeps the body as a raw string. With no content the
                            // text is null. A 404 gives the message "The HTTP status code of the
                            // response was not expected (404)." with status 404.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Runs whether the branch above returned or threw, so the connection held
                        // open by ResponseHeadersRead is always released.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // disposeClient_ is always false here, so this never disposes the shared client.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <returns>All alert emails were successfully deleted.</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task DeleteAlertEmailSubscriptionAsync(long id)
        {
            // Passes CancellationToken.None, so a caller using this overload cannot cancel the
            // request once it has started.
            return DeleteAlertEmailSubscriptionAsync(id, global::System.Threading.CancellationToken.None);
        }
    
        /// <returns>All alert emails were successfully deleted.</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task DeleteAlertEmailSubscriptionAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            
            // Uses the same path as the subscription update; only the HTTP method differs. For id
            // 42 a DELETE is sent to alert-subscriptions/emails/42.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("alert-subscriptions/emails/{id}");
            urlBuilder_.Replace("{id}", global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));
            
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                // The request has no content and no Accept header; only the method and URI are set
                // before the hooks run.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("DELETE");
                    
                    // Same two-step hook order as the update: the builder first, so a hook can
                    // still change the URL, then the finished string once RequestUri is set.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // Sent with ResponseHeadersRead. A body that comes back with a successful
                    // delete is never read and is dropped when the response is disposed.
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
                        
                        // Runs before the status is checked, so the hook also sees the 401, 400
                        // and 500 replies that become exceptions.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        var status_ = (int)response_.StatusCode;
                        // Error replies are handled exactly as in the update. The XiqError payload
                        // is parsed for 401, 400 and 500, and a plain ApiException is thrown when
                        // it is empty.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 400)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        {
                            // The raw body is read without the cancellation token, so cancelling
                            // at this point does not stop the read.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is disposed here even though a successful delete never
                        // reads its body.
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
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule> GetAlertRuleAsync(long policyId, long ruleId)
        {
            // Passes CancellationToken.None, so this overload cannot be cancelled by the caller.
            return GetAlertRuleAsync(policyId, ruleId, global::System.Threading.CancellationToken.None);
        }
    
        /// <returns>Success</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule> GetAlertRuleAsync(long policyId, long ruleId, global::System.Threading.CancellationToken cancellationToken)
        {
            
            // Both ids are formatted with the invariant culture and escaped. For policyId 7 and
            // ruleId 3 the path becomes alert-policies/7/rules/3. The order of the two Replace
            // calls does not matter, because escaped values cannot contain braces that would
            // create a new placeholder.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("alert-policies/{policyId}/rules/{ruleId}");
            urlBuilder_.Replace("{policyId}", global::System.Uri.EscapeDataString(ConvertToString(policyId, global::System.Globalization.CultureInfo.InvariantCulture)));
            urlBuilder_.Replace("{ruleId}", global::System.Uri.EscapeDataString(ConvertToString(ruleId, global::System.Globalization.CultureInfo.InvariantCulture)));
            
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // A GET with no content. Only the Accept header asks the server for JSON.
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // Headers are read first. The body is read later by ReadObjectResponseAsync or
                    // ReadAsStringAsync, depending on the status.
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
                        // The error branches match the other operations. A rule lookup that fails
                        // with 401, 400 or 500 throws rather than returning null.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 400)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 200)
                        {
                            // The body is read as XiqAlertRule. An empty or unreadable object
                            // causes the null check below to throw, so a returned rule is never
                            // null.
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // For unexpected statuses the raw text and merged headers are kept in
                            // the exception so the caller can inspect what the server sent.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Disposal happens after the return value has been read, so the returned
                        // rule does not depend on the response staying open.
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
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule> UpdateAlertRuleAsync(long policyId, long ruleId, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateAlertRuleRequest body)
        {
            // Forwards with CancellationToken.None. The body is not checked here; the null check
            // in the token-taking overload covers both entry points.
            return UpdateAlertRuleAsync(policyId, ruleId, body, global::System.Threading.CancellationToken.None);
        }
    
        /// <returns>Success</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule> UpdateAlertRuleAsync(long policyId, long ruleId, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateAlertRuleRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // As in the subscription update, a null body fails the returned task before any URL is
            // built or any request is sent.
            if (body == null)
                throw new global::System.ArgumentNullException("body");
            
            // Same path template as GetAlertRuleAsync; only the PUT method and the JSON body tell
            // the two apart. For policyId 7 and ruleId 3 the request goes to
            // alert-policies/7/rules/3.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("alert-policies/{policyId}/rules/{ruleId}");
            urlBuilder_.Replace("{policyId}", global::System.Uri.EscapeDataString(ConvertToString(policyId, global::System.Globalization.CultureInfo.InvariantCulture)));
            urlBuilder_.Replace("{ruleId}", global::System.Uri.EscapeDataString(ConvertToString(ruleId, global::System.Globalization.CultureInfo.InvariantCulture)));
            
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // The request body is serialized with the same _settings.Value options used
                    // for every other body, so property naming matches the subscription update.
                    var json_ = global::System.Text.Json.JsonSerializer.Serialize(body, _settings.Value);
                    var content_ = new global::System.Net.Http.StringContent(json_);
                    // Overrides the text/plain type that StringContent sets by default. Without
                    // this line the request would not be labelled as JSON.
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    // The first hook gets the builder while the URL can still be changed. Moving
                    // this call after ToString would hide any hook changes from the request.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // The cancellationToken applies while sending and waiting for the headers.
                    // Reading the body later runs without it.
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
                        
                        // Runs before the status check, so the hook sees every response, including
                        // the ones that end in an exception.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        var status_ = (int)response_.StatusCode;
                        // Errors map exactly as in the other operations. Callers can catch
                        // ApiException<XiqError> to read the server's error object for 401, 400
                        // and 500.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 400)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 500)
                        {
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 200)
                        {
                            // The updated rule is read from the 200 body. An empty body becomes an
                            // exception instead of a null result.
                            var objectResponse_ = await this.ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertRule>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Any other status, such as 404 for a missing rule or 409, ends here,
                            // with the raw body and headers attached to the exception.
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
                // disposeClient_ is never set to true, so the shared client outlives this call.
                if (disposeClient_)
                    client_.Dispose();
            }
        }
        
        /// <returns>Success</returns>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAlertPolicy> GetAlertPolicyAsync(long id)
        {
            // Passes CancellationToken.None to the overload that takes a token, so a caller using
            // this overload cannot cancel the read.
            return GetAlertPolicyAsync(id, global::System.Threading.CancellationToken.None);
        }
    }
}
