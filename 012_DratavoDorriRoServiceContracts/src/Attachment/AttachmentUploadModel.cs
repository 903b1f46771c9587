namespace Dratavo.DorriRo.Service.Contracts.Attachment;

/// <summary>
/// A file uploaded from a device, with its content.
/// </summary>
public class AttachmentUploadModel
{
    public string FileName { get; set; }

    public byte[] FileData { get; set; }

    public byte[] GetFileData() => FileData ?? Array.Empty<byte>();
}
