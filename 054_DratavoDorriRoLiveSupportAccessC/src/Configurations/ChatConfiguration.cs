/*
 * Holds chat feature switches; the chat core counts as enabled when either Adhoc or support
 * request chat is on.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations
{
    public class ChatConfiguration
    {
        public bool IsChatCoreEnabled => IsAdhocEnabled || IsSupportRequestEnabled;
        public bool IsAdhocEnabled { get; set; }
        public bool IsSupportRequestEnabled { get; set; }
    }
}
