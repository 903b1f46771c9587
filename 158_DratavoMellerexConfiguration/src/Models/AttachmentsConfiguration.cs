using Dratavo.DorriRo.LiveSupport.Share.Enums;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
public class AttachmentsConfiguration
{
    public bool Enabled { get; set; }

    public long MaximumSizeBytes { get; set; }

    public AttachmentsFilterState FilterState { get; set; }

    public string WhiteList { get; set; }

    public string BlackList { get; set; }
}
