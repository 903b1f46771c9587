namespace Dratavo.DorriRo.Service.Contracts.Attachment;

/// <summary>
/// A stored upload: its storage id, original name and size in bytes.
/// </summary>
public class AttachmentModel
{
    public string AttachmentId { get; set; }

    public string FileName { get; set; }

    public long? FileSize { get; set; }
}

/// <summary>
/// One file of a zipped download.
/// </summary>
public class SingleFileDownloadModel
{
    public string AttachmentId { get; set; }

    public string FileName { get; set; }
}

/// <summary>
/// A pending download of an attachment to a device.
/// </summary>
public class CreateDownloadModel
{
    public string AttachmentId { get; set; }

    public string FileName { get; set; }

    public int AttachmentActivityId { get; set; }
}
