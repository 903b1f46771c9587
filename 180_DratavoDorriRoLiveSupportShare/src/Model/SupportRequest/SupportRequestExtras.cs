/*
 * Extra support request data holding only an optional OsId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

public class SupportRequestExtras
{
    public int? OsId { get; set; }
}
