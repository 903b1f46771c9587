/*
 * Empty RequestBody subtype that most message body classes shown here derive from.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

public class MellerexMessage : RequestBody
{
}
