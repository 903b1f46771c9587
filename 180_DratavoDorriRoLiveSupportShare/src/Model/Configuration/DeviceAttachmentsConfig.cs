/*
 * Attachment settings: a switch, allow and deny lists as single strings, and a byte size cap.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class DeviceAttachmentsConfig
{
    public bool Enabled { get; set; }
    public string WhiteList { get; set; }
    public string BlackList { get; set; }
    public long MaximumSizeBytes { get; set; }
}
