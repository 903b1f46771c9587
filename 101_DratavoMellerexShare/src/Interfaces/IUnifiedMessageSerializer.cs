/*
 * Turns a unified message header into a typed message and returns its deserialized body separately
 * through the out parameter.
 */
namespace Dratavo.Mellerex.Share.Interfaces
{
    using Dratavo.Mellerex.Share.Model.UniversalMessages;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

    public interface IUnifiedMessageSerializer
    {
        IUnifiedMessage Deserialize(UnifiedMessageHeader message, out object content);
    }
}
