/*
 * Declares attachment operations: creating one from an HTTP request asynchronously with
 * cancellation, reading one or several attachments as a single stream, checking existence, and
 * getting sized or default thumbnails.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

using Microsoft.AspNetCore.Http;

using Dratavo.DorriRo.Service.Contracts.Attachment;

public interface IAttachmentProvider
{
    Task<AttachmentModel> CreateAttachment(HttpRequest request, CancellationToken cancellationToken);
    Stream GetAttachment(string attachmentId);
    Stream GetAttachments(IEnumerable<SingleFileDownloadModel> files);
    bool AttachmentExists(string attachmentId);
    Stream GetThumbnail(string attachmentId, string attachmentFileName, int? widthValue, int? heightValue);
    Stream GetDefaultThumbnail(int? width, int? height);
}
