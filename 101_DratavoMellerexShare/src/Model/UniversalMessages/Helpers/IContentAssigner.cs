/*
 * Assigns content onto a unified message, with both passed as plain objects.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Helpers
{
    public interface IContentAssigner
    {
        void AssignContent(object unifiedMessage, object content);
    }
}
