/*
 * Settings for chunked attachment transfer: the chunk size limits, the acknowledgement window and
 * the upload folder.
 */
namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class AttachmentsConfiguration
{
    public ulong MinChunkSize { get; set; }
    public ulong MaxChunkSize { get; set; }
    public uint AcknowledgementWindow { get; set; }
    public string? UploadFolder { get; set; }
}
