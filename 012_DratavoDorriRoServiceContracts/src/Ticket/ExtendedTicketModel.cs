using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// A ticket with its prefixed id and associated devices.
/// </summary>
public partial class ExtendedTicketModel : TicketModel
{
    public string PrefixedTicketId { get; set; }

    public DeviceModel[] Devices { get; set; }
}
