/*
 * Declares thumbnail handling: returning a thumbnail or a default thumbnail as a stream, creating
 * images from a file name and path with optional size and output path, and deleting an
 * attachment's thumbnails.
 */
using System.Drawing;
using System.IO;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface IThumbnailProvider
{
    Stream GetThumbnail(string attachmentId, string fileName, int? width, int? height);
    Image CreateThumbnail(string fileName, string filePath);
    Image CreateThumbnail(string fileName, string filePath, int? width, int? height);
    Image CreateThumbnail(string fileName, string filePath, int? width, int? height, string thumbFilePath);
    void DeleteThumbnails(string attachmentId);
    Stream GetDefaultThumbnail(int? width, int? height);
}
