namespace Dratavo.DorriRo.Service.Contracts.Group;

/// <summary>
/// Kinds of ticket group: ordinary ones and those kept in an external ticketing system.
/// </summary>
public enum GroupTypeId
{
    Normal = 1,
    External = 2,

    /// <summary>
    /// The name the external incident configuration uses for <see cref="External"/>.
    /// </summary>
    ExternalTicketing = External,
}
