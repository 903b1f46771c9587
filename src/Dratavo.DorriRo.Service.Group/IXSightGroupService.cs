using Dratavo.DorriRo.Service.Contracts.Group;

namespace Dratavo.DorriRo.Service.Group;

/// <summary>
/// Creates and deletes ticket groups.
/// </summary>
public interface IXSightGroupService
{
    Task<GroupModel> AddGroupAsync(GroupModel group);

    Task DeleteGroupAsync(Guid userId, int groupId, GroupTypeId groupTypeId);
}
