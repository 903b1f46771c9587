/*
 * Declares callbacks for changes to the adhoc and support-request chat switches and to the support
 * channel.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public interface IChatConfigurationHandler
    {
        Task HandleChatConfigurationChanged(bool isAdhocEnabled, bool isSrEnabled);
        Task HandleSupportChannelChanged(int supportChannel);
    }
}
