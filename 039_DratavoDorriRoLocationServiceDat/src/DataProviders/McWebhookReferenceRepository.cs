/*
 * Reads one webhook reference id from a database view. It returns null instead of throwing when
 * the view has no row or the query fails.
 */
using System.Data;
using Microsoft.Extensions.Logging;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

public class McWebhookReferenceRepository : IMcWebhookReferenceRepository
{
    private readonly IDatabase _database;
    private readonly ILogger<McWebhookReferenceRepository> _logger;

    private const string McWebhookViewQuery = @"SELECT TOP 1 ReferenceId FROM [dbo].[vw_mcWebhookReferenceId]";

    public McWebhookReferenceRepository(IDatabase database, ILogger<McWebhookReferenceRepository> logger)
    {
        _database = database;
        _logger = logger;
    }

    public async Task<Guid?> GetMcWebhookReferenceId(CancellationToken cancellationToken = default)
    {
        Guid? referenceId = null;
        try
        {
            var command = _database.CreateCommand(McWebhookViewQuery);
            referenceId = await command.ExecuteReaderAsync(ReadReferenceId, cancellationToken);
            _logger.LogDebug("Resolved MC Webhook referenceId: {ReferenceId}", referenceId);
        }
        catch (Exception e)
        {
            // Any exception is logged and the method still returns null, so callers must handle a
            // missing id.
            _logger.LogError(e, "Error while resolving MC Webhook Reference Id");
        }

        return referenceId;
    }

    private static Guid? ReadReferenceId(IDataReader reader)
    {
        // An empty view yields null. Otherwise the ReferenceId column is looked up by name and
        // read from the first row.
        if (!reader.Read())
        {
            return null;
        }
        return reader.GetGuid(reader.GetOrdinal("ReferenceId"));
    }
}
