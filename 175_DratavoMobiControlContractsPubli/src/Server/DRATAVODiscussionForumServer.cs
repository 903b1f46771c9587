/*
 * Adds one server URL string to the inherited Server name and status.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    public class DRATAVODiscussionForumServer : Server
    {
        public string ServerUrl { get; set; }
    }
}
