using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    public class MessageConfigCollection : GenericConfigCollection<MessageConfigElement>
    {
        protected override string UniqueIdAttribute => "name";
    }
}
