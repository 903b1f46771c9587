/*
 * Message body type with no members; it inherits RequestBody validation unchanged.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public class ContentLessMessage: RequestBody
    {
    }
}
