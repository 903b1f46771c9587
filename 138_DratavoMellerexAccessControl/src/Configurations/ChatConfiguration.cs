/*
 * Holds two chat switches and derives a core flag from them.
 */
namespace Dratavo.Mellerex.AccessControl.Configurations
{
    public class ChatConfiguration
    {
        /// <summary>
        /// Computed only, no setter; false only when both switches are off.
        /// </summary>
        public bool IsChatCoreEnabled => IsAdhocEnabled || IsSupportRequestEnabled;

        public bool IsAdhocEnabled { get; set; }
        public bool IsSupportRequestEnabled { get; set; }
    }
}
