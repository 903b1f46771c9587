/*
 * Reads and writes two JSON configuration documents, the IPv4 private subnet map and the VPN port
 * map, through paired get and set stored procedures. Each procedure returns its JSON inside an XML
 * wrapper, which StripXmlWrapper removes before the text is returned. An empty or whitespace
 * result becomes "[]".
 */
using Dratavo.Data.SqlClient;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class IpService
{
    /// <summary>
    /// Database access.
    /// </summary>
    private readonly IDatabase _database;

    public IpService(IDatabase database)
    {
        _database = database;
    }

    /// <summary>
    /// Returns the current Ipv4 private subnet mapping config as stored JSON.
    /// </summary>
    public string GetMappings()
    {
        var xml = _database.StoredProcedures["xds_GetIP4PrivateMap"].ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(xml))
        {
            return "[]";
        }

        return StripXmlWrapper(xml);
    }

    /// <summary>
    /// Passes the caller's body unchanged as the config parameter. Returns the procedure's result,
    /// unwrapped the same way as GetMappings.
    /// </summary>
    public string UpdateMappings(string body)
    {
        var result = _database.StoredProcedures["xds_SetIP4PrivateMap"];
        result.Parameters.Add("config", body);

        var xml = result.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(xml))
        {
            return "[]";
        }
        return StripXmlWrapper(xml);
    }

    /// <summary>
    /// Returns the current VPN port mapping config as stored JSON.
    /// </summary>
    public string GetPorts()
    {
        var xml = _database.StoredProcedures["xds_GetVpnPortMapping"].ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(xml))
        {
            return "[]";
        }

        return StripXmlWrapper(xml);
    }

    /// <summary>
    /// Same flow as UpdateMappings, against the VPN port mapping procedure.
    /// </summary>
    public string UpdatePorts(string body)
    {
        var result = _database.StoredProcedures["xds_SetVpnPortMapping"];
        result.Parameters.Add("config", body);

        var xml = result.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(xml))
        {
            return "[]";
        }
        return StripXmlWrapper(xml);
    }

    /// <summary>
    /// The SPs wrap their JSON in &lt;A&gt;...&lt;/A&gt;; strip the wrapper and unescape the XML entities.
    /// </summary>
    private static string StripXmlWrapper(string xml)
    {
        // Uses plain text replacement rather than XML parsing. Any "<A>" or "</A>" anywhere in the
        // text is removed, and only the five predefined XML entities are unescaped.
        return xml
            .Replace("<A>", "")
            .Replace("</A>", "")
            .Replace("&gt;", ">")
            .Replace("&lt;", "<")
            .Replace("&quot;", "\"")
            .Replace("&apos;", "\'")
            .Replace("&amp;", "&");
    }
}
