/*
 * Common base for message bodies; it adds nothing to RequestBody's validation.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public class MellerexMessage : RequestBody
    {
    }
}
