/*
 * Accept request naming the support request by its integer id.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestAcceptRequest: MellerexMessage
    {
        public int Id { get; set; }
    }
}
