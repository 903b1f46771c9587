/*
 * Declares download records: CreateDownload returns a string whose form depends on returnUri and
 * takes an optional deviceId, while GetDownload and ExtendDownload take a download id.
 */
using Dratavo.DorriRo.Service.Contracts.Attachment;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface IDownloadProvider
{
    string CreateDownload(CreateDownloadModel attachment, int attachmentActivityId, bool returnUri, string? deviceId = null);
    CreateDownloadModel GetDownload(string downloadId);
    void DeleteExpiredDownloads();
    void ExtendDownload(string downloadId);
}
