/*
 * Keeps a lazily loaded group tree with tri-state checkbox selection, a group search, and the
 * ability to expand the tree down to a group picked from the search results. Requests go out
 * through MediatR's ISender, and incoming group lists are fed back in through FromModel, which
 * picks a handler by message type. Every handler works on the shared DeviceGroups tree, where an
 * unloaded subtree is marked by a lone null child. After each selection change, the whole
 * selection is rebuilt from the tree and sent as one device-list request.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Requests;
using ISender = MediatR.ISender;

namespace PRIDARA.WinUI.FindMyDevice.Components.GroupView;



internal partial class GroupViewModel : ObservableObject
{
    [ObservableProperty]
    private ObservableCollection<Group> _deviceGroups = [];

    [ObservableProperty]
    private string _groupSearchQuery = string.Empty;

    [ObservableProperty]
    private string _searchResultText = "No Groups Found";

    [ObservableProperty]
    private ObservableCollection<Group> _filteredGroups = [];

    [ObservableProperty]
    private bool _groupSearchVisibility;

    /// <summary>
    /// Called with the groups on the path from the root down to the chosen search result, once
    /// every level of that path has loaded.
    /// </summary>
    public Action<List<Group>>? ExpandItemRequest { get; set; }

    public Action? ScrollContainer { get; set; }

    private readonly ISender _sender;

    /// <summary>
    /// These three fields track one expand-to-group run: whether it is active, how many
    /// device_group batches have arrived, and the ascendants in root-first order.
    /// </summary>
    private bool GroupAscendingRequestStarted = false;

    private int AscendingGroupReceived = 0;

    private List<Group> groupAscendants = [];


    public GroupViewModel(ISender sender)
    {
        _sender = sender;
        InitializeViewModel();
    }

    [RelayCommand]
    private async Task SelectGroup(Group group)
    {
        // The group is toggled first, so that the state it passes to its children and parents is
        // the new one.
        group.IsDevicesSelected = !group.IsDevicesSelected;
        ChangeIconState(group);
        await SendRequestForDeviceList();
    }

    [RelayCommand]
    private async Task ExpandGroup(Group group)
    {
        // A null first child is the placeholder added by AddToHierarchy, so children are requested
        // only while the group is still unloaded.
        if(group.Children[0] == null)
        {
            await _sender.Send(new GetDeviceGroupRequest(group.ReferenceId));
        }
    }

    [RelayCommand]
    private async Task OnGroupSearch(string query)
    {
        // An empty query hides the result list and sends no request.
        GroupSearchVisibility = !string.IsNullOrEmpty(query);
        if (GroupSearchVisibility)
            await _sender.Send(new GroupSearchRequest(query));
    }

    [RelayCommand]
    private async Task OnSelectGroupByFilter(Group group)
    {
        GroupSearchVisibility = false;
        // The group's ascendants are fetched so that the tree can be loaded and expanded down to
        // the chosen group.
        await _sender.Send(new GetGroupAscendantRequest(group.ReferenceId));
    }

    public void FromModel(List<Group> groups, string msgType)
    {
        // Any other message type is ignored.
        switch (msgType)
        {
            case "device_group":
                OnDeviceGroupsReceived(groups);
                break;
            case "group_search":
                OnGroupSearchReceived(groups);
                break;
            case "group_ascendant":
                OnGroupAscendantsReceived(groups);
                break;

        }
    }

    /// <summary>
    /// The expand-to-group fields are left untouched here.
    /// </summary>
    public void InitializeViewModel()
    {
        DeviceGroups.Clear();
        FilteredGroups.Clear();
        GroupSearchQuery = string.Empty;
        GroupSearchVisibility = false;
    }

    private void OnDeviceGroupsReceived(List<Group> groups)
    {
        foreach (var item in groups)
        {
            AddToHierarchy(item);
        }

        if(GroupAscendingRequestStarted)
        {
            
            // Every device_group batch counts, whatever its source. For example, with ascendants
            // [Root, Mid, Leaf], the expansion fires after the third batch, and the counters are
            // then reset.
            if(++AscendingGroupReceived == groupAscendants.Count)
            {
                ExpandToGroup(groupAscendants);
                AscendingGroupReceived = 0;
                GroupAscendingRequestStarted = false;
            }
            
        }
       
    }


    private void OnGroupSearchReceived(List<Group> groups)
    {
        FilteredGroups.Clear();
        groups.ForEach(x =>
        {
            FilteredGroups.Add(x);
            
        });
        // For example, 3 results give "3 Group(s) Found".
        SearchResultText = groups.Count > 0 ? $"{groups.Count} Group(s) Found" : "No Groups Found";

        ScrollContainer?.Invoke();
    }

    /// <summary>
    /// This is async void, so callers do not wait for it. Any earlier run is reset by clearing the
    /// counter and the list.
    /// </summary>
    private async void OnGroupAscendantsReceived(List<Group> groups)
    {
        GroupAscendingRequestStarted = true;
        AscendingGroupReceived = 0;
        groupAscendants.Clear();

        // Need to build the hierarchy from root to child so that id can be expanded properly
        // That's why we are reversing the enumerable

        groupAscendants.AddRange(groups.AsEnumerable().Reverse());


        foreach (var item in groupAscendants)
        {
            // Requests go one at a time, root first, with a 50 ms pause between them. This matters
            // because SetChildGroup drops a child whose parent is not in the tree yet.
            await _sender.Send(new GetDeviceGroupRequest(item.ReferenceId));
            await Task.Delay(50);
        }

    }



    /// <summary>
    /// The new state is pushed down to every loaded descendant, and then every ancestor is
    /// recomputed from its children.
    /// </summary>
    private void ChangeIconState(Group group)
    {
        // Set the state based on if the current group is selecting all devices for sending request or not.

        group.State = group.IsDevicesSelected ? GroupSelectorState.Immediate_All : GroupSelectorState.None;

        // Change the status of all the children of the current group
        ChangeChildrenState(group);

        // Change the status of parent group of the current group
        ChangeParentState(FindGroupById(DeviceGroups, group.ParentId));
    }

    private void ChangeChildrenState(Group group)
    {
        // Recursively update the all children of the group passed.

        foreach (var child in group.Children)
        {
            // Reaching the null placeholder stops the walk. Children loaded later copy the state
            // from SetChildGroup instead.
            if (child == null) return;

            child.IsDevicesSelected = group.IsDevicesSelected;
            child.State = group.State;
            ChangeChildrenState(child);
        }

    }


    /// <summary>
    /// Example: an unselected parent with one child in Immediate_All and one in None becomes
    /// No_Immediate_Some. If the parent itself is selected, it becomes Immediate_Some.
    /// </summary>
    private void ChangeParentState(Group group)
    {
        // Recursively update the parent group of the passed group

        if (group == null) return;

        var children = group.Children;

        // Get the possible states of child

        bool isNoneSelected = children.All(c =>
    !c.IsDevicesSelected && c.State == GroupSelectorState.None);

        // A child counts as fully selected only when both its own devices and its whole subtree
        // are selected.
        bool isAllChildrenSelected = children.All(c =>
           c.IsDevicesSelected && c.State == GroupSelectorState.Immediate_All);

        // Update the parent state accordingly
        if (isNoneSelected)
        {
            group.State = group.IsDevicesSelected ? GroupSelectorState.Only_Immediate : GroupSelectorState.None;
        }
        else if (isAllChildrenSelected)
        {
            group.State = group.IsDevicesSelected ? GroupSelectorState.Immediate_All : GroupSelectorState.No_Immediate_All;
        }
        else
        {
            group.State = group.IsDevicesSelected ? GroupSelectorState.Immediate_Some : GroupSelectorState.No_Immediate_Some;
        }

        // Move to the next parent group
        ChangeParentState(FindGroupById(DeviceGroups, group.ParentId));
    }

    private void AddToHierarchy(Group group)
    {

        // The null child gives the UI an expandable node before any children have been fetched.
        if (group.ChildrenCount > 0)
        {
            group.Children.Add(null);
        }

        // A null or empty ParentId makes the group a root.
        if (string.IsNullOrEmpty(group.ParentId))
        {
            SetRootGroup(group);
            return;
        }

        SetChildGroup(group);

    }

    /// <summary>
    /// A root that is already in the tree, matched by ReferenceId, is not added again, so reloading
    /// the roots does not create duplicates.
    /// </summary>
    private void SetRootGroup(Group group)
    {
        // We have received a root group (no parent)
        // Check if the group already exists in the list and then add it to the tree.

        if (!DeviceGroups!.Any(g => g.ReferenceId == group.ReferenceId))
            DeviceGroups.Add(group);
    }

    private void SetChildGroup(Group group)
    {
        // If the parent is not in the loaded tree yet, the group is dropped.
        var parentGroup = FindGroupById(DeviceGroups, group.ParentId);

        if (parentGroup is not null)
        {
            // Clear loading indicator
            if (parentGroup.Children.Count == 1 && parentGroup.Children[0] == null)
                parentGroup.Children.Clear();

            // Children that are already present are skipped, so expanding a group again does not
            // duplicate them.
            if (!parentGroup.Children.Any(g => g.ReferenceId == group.ReferenceId))
            {
                // A new child copies the parent's state only when the parent is uniformly all or
                // none. Under a mixed parent, the child keeps its default state.
                if (parentGroup.State is GroupSelectorState.Immediate_All or GroupSelectorState.None)
                {
                    group.State = parentGroup.State;
                    group.IsDevicesSelected = parentGroup.IsDevicesSelected;
                }

                parentGroup.Children.Add(group);
            }
        }
    }

    /// <summary>
    /// This is a depth-first search that returns the first match, or null. Subtrees that still hold
    /// only the placeholder are not entered.
    /// </summary>
    private Group? FindGroupById(IEnumerable<Group> groups, string? groupId)
    {
        if (groupId == null) return null;

        foreach (var idx in groups)
        {
            if (idx.ReferenceId == groupId)
            {
                return idx;
            }

            if (idx.ChildrenCount >= 1 && idx.Children[0] != null)
            {
                var result = FindGroupById(idx.Children, groupId);
                if (result != null)
                    return result;
            }
        }

        return null;
    }

    private void ExpandToGroup(List<Group> groups)
    {
        // An entry can be null if its group is not in the loaded tree.
        List<Group> expandedGroups = [];
        foreach (var group in groups)
        {
            expandedGroups.Add(FindGroupById(DeviceGroups, group.ReferenceId));
        }
        ExpandItemRequest?.Invoke(expandedGroups);
    }

    private async Task SendRequestForDeviceList()
    {
        List<GroupDeviceList> deviceList = [];

        // The list is rebuilt from the whole tree on every change, so each request carries the
        // full selection.
        GetFilteredGroupList(DeviceGroups, ref deviceList);

        await _sender.Send(new GetGroupDeviceListRequest(deviceList));
    }

    /// <summary>
    /// Immediate_All sends one entry covering the whole subtree, and Only_Immediate sends the group
    /// alone; neither looks further down. None skips the subtree. Partial states add the group only
    /// if its own devices are selected, then recurse. Example: A in No_Immediate_Some with child B
    /// in Immediate_All gives [{B, true}].
    /// </summary>
    private void GetFilteredGroupList(IEnumerable<Group> groups, ref List<GroupDeviceList> deviceList)
    {
        foreach (var group in groups)
        {
            switch (group.State)
            {
                case GroupSelectorState.Immediate_All:

                    deviceList.Add(new GroupDeviceList { ReferId = group.ReferenceId, AllChildren = true });
                    break;

                case GroupSelectorState.Only_Immediate:
                    deviceList.Add(new GroupDeviceList { ReferId = group.ReferenceId, AllChildren = false });
                    break;

                case GroupSelectorState.None:
                    break;

                default:
                    if (group.IsDevicesSelected)
                        deviceList.Add(new GroupDeviceList { ReferId = group.ReferenceId, AllChildren = false });

                    GetFilteredGroupList(group.Children, ref deviceList);
                    break;
            }
        }
    }


}
