/*
 * Describes an attachment by an optional name and hash plus its size.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

using System.ComponentModel.DataAnnotations;

public class ChatAttachment
{
    public string? Name { get; set; }
    public long Size { get; set; }
    public string? Hash { get; set; }
}
