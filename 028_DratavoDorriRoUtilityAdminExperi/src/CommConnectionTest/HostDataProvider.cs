/*
 * Loads host lists from SQL Server by calling stored procedures, one method per source. Each
 * method turns every row into a HostModel tagged with its server type. Each method opens its own
 * connection and reads all rows into a new list. The reader, command and connection are disposed
 * when the method returns.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.CommConnectionTest;

public static class HostDataProvider
{
    public static List<HostModel> GetLandanixList(string dwConnectionString)
    {
        using var dwConnection = new SqlConnection(dwConnectionString);
        dwConnection.Open();

        using var dwCommand = dwConnection.CreateCommand();
        dwCommand.CommandType = CommandType.StoredProcedure;
        dwCommand.CommandText = "dbo.xds_GetAllLandanix";

        var list = new List<HostModel>();
        using var dwReader = dwCommand.ExecuteReader();
        while (dwReader.Read())
        {
            // Fqdn is expected to hold "host:port". A value with no colon, more than one colon, or
            // a non-numeric port is printed to the console and skipped. For example, "name:abc" is
            // skipped, while "name:5494" yields host "name" and port 5494.
            var landanix = dwReader.GetString("Fqdn");
            var split = landanix.Split(':');

            if (split.Length != 2 || !int.TryParse(split[1], out var port))
            {
                Console.WriteLine("GetLandanixList: incorrect format of FQDN: " + landanix);
                continue;
            }

            var landanixModel = new HostModel
            {
                ServerType = "LANDANIX",
                HostId = dwReader.GetByte("LandanixId").ToString(),
                Host = split[0],
                CommPort = port,
            };
            list.Add(landanixModel);
        }

        return list;
    }

    public static List<HostModel> GetXdsList(string imConnectionString)
    {
        using var imConnection = new SqlConnection(imConnectionString);
        imConnection.Open();

        using var imCommand = imConnection.CreateCommand();
        imCommand.CommandType = CommandType.StoredProcedure;
        imCommand.CommandText = "dbo.im_GetHost";

        var list = new List<HostModel>();
        using var imResult = imCommand.ExecuteReader();
        while (imResult.Read())
        {
            var xdsModel = new HostModel
            {
                ServerType = "XDS",
                HostId = imResult.GetGuid("HostPublicId").ToString(),
                Host = imResult.GetString("Host"),
                CommPort = imResult.GetInt32("CommPort"),
            };
            list.Add(xdsModel);
        }

        return list;
    }
}
