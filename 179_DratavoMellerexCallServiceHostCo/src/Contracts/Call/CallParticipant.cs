/*
 * A call member as shown to clients: identifier, names, and a status held as plain text.
 */
namespace Dratavo.Mellerex.CallService.Host.Common.Contracts.Call
{
    public class CallParticipant
    {
        public Guid Id { get; set; }

        public string UserName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Status { get; set; }
    }
}
