/*
 * Assigns an untyped body to a UnifiedMessage<T>'s Body; a body not of type T is stored as null.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Helpers;

using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

public class ContentAssigner<T> : IContentAssigner where T : RequestBody
{
    public void AssignContent(object unifiedMessage, object body)
    {
        (unifiedMessage as UnifiedMessage<T>).Body = body as T;
    }
}
