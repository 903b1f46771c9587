/*
 * Response model with one flag telling whether a user is allowed access.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public class McCheckUserAccessResponse
    {
        public bool IsAllowed { set; get; }
    }
}
