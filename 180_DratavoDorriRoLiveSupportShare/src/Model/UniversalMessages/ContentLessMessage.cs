/*
 * Empty RequestBody subtype that adds no fields, so only the base validation applies.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

public class ContentLessMessage : RequestBody
{
}
