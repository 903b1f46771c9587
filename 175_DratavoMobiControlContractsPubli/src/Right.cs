/*
 * One user's view and manage flags, each set independently of the other.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class Right
    {
        public string Username { get; set; }

        public bool CanView { get; set; }

        public bool CanManage { get; set; }
    }
}
