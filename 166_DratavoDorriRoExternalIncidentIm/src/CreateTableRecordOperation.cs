/*
 * Creates a record in a named ServiceNow table as one batched request and, on a 201 Created
 * response, captures the new record's sys_id in SysId. The record is serialized to JSON and
 * Base64-encoded into the request body, and any other status falls through to the base class error
 * handling.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;

using Newtonsoft.Json;

using Dratavo.DorriRo.ExternalIncident.Implementation.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    internal class CreateTableRecordOperation<T> : BatchOperation where T : ServiceNowTableRecord
    {
        private readonly string _tableName;

        public T ServiceNowTableRecord { get; }

        public string SysId { get; private set; }

        public CreateTableRecordOperation(string tableName, T serviceNowTableRecord)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(tableName);
            ArgumentNullException.ThrowIfNull(serviceNowTableRecord);

            _tableName = tableName;
            ServiceNowTableRecord = serviceNowTableRecord;
        }

        public override RestRequest ToRestRequest(string requestId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(requestId);

            return new RestRequest
            {
                Id = requestId,
                ExcludeResponseHeaders = true,
                HttpMethod = HttpMethod.Post.Method,
                Url = $"/api/now/v2/table/{_tableName}?sysparm_fields=sys_id",
                Body = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ServiceNowTableRecord))),
                Headers =
                {
                    new RestHeader { Name = "Content-Type", Value = "application/json"},
                    new RestHeader { Name = "Accept", Value = "application/json" },
                }
            };
        }

        protected override bool OnResponse(RestResponse restResponse)
        {
            // Any status other than 201 returns false so the base class fills ErrorMessage.
            if (HttpStatus != HttpStatusCode.Created)
            {
                return false;
            }

            // The body is decoded the same way as in the base class: Base64, then UTF-8, then
            // JSON.
            var serializedResponse =
                JsonConvert.DeserializeObject<ServiceNowResult<ServiceNowTableRecord>>(
                    System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(restResponse.Body)));

            SysId = serializedResponse?.Result.SysId;

            return true;
        }
    }
}
