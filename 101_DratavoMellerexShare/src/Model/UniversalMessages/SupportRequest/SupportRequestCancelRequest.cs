/*
 * Cancel request naming the support request by its integer id.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestCancelRequest: MellerexMessage
    {
        public int Id { get; set; }
    }
}
