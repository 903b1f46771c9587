/*
 * Resolve request naming the support request by its integer id.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestResolveRequest : MellerexMessage
    {
        public int Id { get; set; }
    }
}
