/*
 * Queries custom attribute definitions and configuration group hierarchies per MobiControl
 * instance and user through stored procedures. Results are JSON strings with the <A> wrappers
 * removed and a few entities decoded, or "[]" when nothing comes back.
 */
using System;
using System.Data;
using Microsoft.AspNetCore.Http;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Session.Constants;
using Dratavo.DorriRo.Framework.Session.Contracts.Dto;
using Dratavo.DorriRo.Framework.Session.Services;


namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class GeneralService
{
    private readonly IDatabase _db;

    public GeneralService(IDatabase database)
    {
        _db = database;
    }

    //get custom attributes OIL->OV (these are defined in MC console as description - identified by description key)
    public string GetCustomAttributes(int mcInstanceId)
    {
        var command = _db.StoredProcedures["conf_getCustomAttributes"];
        command.Parameters.Add("mcInstanceId", mcInstanceId);

        var result = command.ExecuteScalar<string>();
        // Only a null or empty result falls back to "[]"; unlike the other methods here, a
        // whitespace-only result still goes through Clean.
        if (string.IsNullOrEmpty(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    public string GetRootGroups(int id, Guid userId, string parentId)
    {
        var command = _db.StoredProcedures["conf_GetConfigGroups"];
        command.Parameters.Add("mcInstanceId", id);
        command.Parameters.Add("userId", userId);

        // A parentId that is not a valid GUID, such as null or "abc", becomes a null Guid?. It is
        // passed as a null value typed UniqueIdentifier.
        var groupParent = Guid.TryParse(parentId, out var parsedUid) ? parsedUid : (Guid?)null;
        command.Parameters.Add("parentList", groupParent, SqlDbType.UniqueIdentifier);


        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    public string GetParentList(string groupList, Guid userId)
    {
        var command = _db.StoredProcedures["conf_GetConfigGroupAscendants"];
        command.Parameters.Add("groupList", groupList);
        command.Parameters.Add("userId", userId);


        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    public string GetGroupsSearch(int id, string searchText, Guid userId)
    {
        var command = _db.StoredProcedures["conf_GetConfigGroupSearch"];
        command.Parameters.Add("expression ", searchText);
        command.Parameters.Add("mcInstanceId  ", id);
        command.Parameters.Add("userId ", userId);


        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    private static string Clean(string value)
    {
        // Decodes &le; and &ge; to two-character operators but leaves &quot; and &apos; encoded.
        // &amp; comes last, so "&amp;lt;" becomes "&lt;".
        return value.Replace("<A>", string.Empty).Replace("</A>",string.Empty).Replace("&gt;", ">", StringComparison.InvariantCulture)
            .Replace("&lt;", "<", StringComparison.InvariantCulture)
            .Replace("&le;", "<=", StringComparison.InvariantCulture)
            .Replace("&ge;", ">=", StringComparison.InvariantCulture)
            .Replace("&amp;", "&", StringComparison.InvariantCulture);
    }
}
