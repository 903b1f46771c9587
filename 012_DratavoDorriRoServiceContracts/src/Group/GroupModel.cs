namespace Dratavo.DorriRo.Service.Contracts.Group;

/// <summary>
/// A ticket group: its id, names, kind and state.
/// </summary>
public class GroupModel
{
    public int GroupId { get; set; }

    public string GroupName { get; set; }

    public string ShortGroupName { get; set; }

    public GroupTypeId GroupTypeId { get; set; }

    public bool IsDeleted { get; set; }

    public bool IsDisabled { get; set; }
}
