/*
 * Inserts one record into a named ServiceNow table as a batch sub-request. On a 201 Created reply
 * it reads the new record's sys_id into SysId; any other status goes to the base class's error
 * handling.
 */
using Newtonsoft.Json;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

internal class CreateTableRecordOperation<T> : BatchOperation
    where T : ServiceNowTableRecord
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
                new RestHeader { Name = "Content-Type", Value = "application/json" },
                new RestHeader { Name = "Accept", Value = "application/json" }
            }
        };
    }

    protected override bool OnResponse(RestResponse restResponse)
    {
        // ProcessResponse has already set HttpStatus. Returning false sends any status other than
        // 201 to the base class to fill ErrorMessage.
        if (HttpStatus != HttpStatusCode.Created)
        {
            return false;
        }
        
        var content = Encoding.UTF8.GetString(Convert.FromBase64String(restResponse.Body));

        var serviceNowResult = JsonConvert.DeserializeObject<ServiceNowResult<ServiceNowTableRecord>>(content);

        // If the content deserializes to null, SysId stays null while the reply still counts as
        // handled.
        SysId = serviceNowResult?.Result.SysId;

        return true;

    }
}
