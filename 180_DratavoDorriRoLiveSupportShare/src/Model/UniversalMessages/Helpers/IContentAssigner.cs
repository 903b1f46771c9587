/*
 * Takes an untyped unified message and a content object and assigns the content to the message.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Helpers
{
    public interface IContentAssigner
    {
        void AssignContent(object unifiedMessage, object content);
    }
}
