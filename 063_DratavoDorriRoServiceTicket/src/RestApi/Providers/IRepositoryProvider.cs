/*
 * Exposes a connection string and saves a thumbnail memory stream under a file id.
 */
using System.IO;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface IRepositoryProvider
{
    string ConnectionString { get; }

    void SaveThumbnail(MemoryStream stream, string fileId); 
}
