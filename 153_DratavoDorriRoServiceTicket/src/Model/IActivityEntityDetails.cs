namespace Dratavo.DorriRo.Service.Ticket.Model;

/// <summary>
/// The type-specific part of an activity (note, file, e-mail, device capture or snapshot).
/// </summary>
public interface IActivityEntityDetails
{
}
