/*
 * Pairs a remote-control activity client with a mutable live-session count.
 */
using Dratavo.DorriRo.Service.Client;

namespace Dratavo.DorriRo.Service.RemoteControl
{
    internal class ActiveSession
    {
        /// <summary>
        /// A field, unlike Client, so it can be passed by ref.
        /// </summary>
        public int LiveSessionCount;
        public RemoteControlActivityClient Client { get; set; }
    }
}
