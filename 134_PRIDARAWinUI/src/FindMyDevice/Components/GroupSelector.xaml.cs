/*
 * Connects the tree and the search result list declared in the XAML to a view model resolved from
 * the app's service container. Taps, result picks and first-time node expansions go to the view
 * model as commands. In the other direction, the view model raises requests that are handled here
 * to expand a chain of groups or to scroll back to the top. A set of reference ids, shared by the
 * expanding handler and the path expansion, keeps ExpandGroupCommand from being re-sent for a
 * group this control has already expanded.
 */
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRIDARA.WinUI.FindMyDevice.Components.GroupView;

namespace PRIDARA.WinUI.FindMyDevice.Components;

/// <summary>
///     A control that provides a group selector interface.
/// </summary>
public sealed partial class GroupSelector : UserControl
{
    // View model for managing group data, commands, and presentation logic.
    private readonly GroupViewModel _vm;

    /// <summary>
    ///     Constructor
    /// </summary>
    public GroupSelector()
    {
        InitializeComponent();
        // GetRequiredService throws if GroupViewModel is not registered, so the control cannot be
        // built without it.
        _vm = App.Services.GetRequiredService<GroupViewModel>();
        _vm.InitializeViewModel();
        // Both handlers run whenever the view model raises these events; the view model decides
        // when.
        _vm.ExpandItemRequest += ExpandToGroupPathAsync;
        _vm.ScrollContainer += ScrollGroupContainerToTop;
    }

    // Stores a collection of group names that have been expanded or have already been initialized.
    private readonly HashSet<string> _alreadyExpandedGroups = new();

    /// <summary>
    ///     Triggered when a group or subgroup in the tree is selected.
    /// </summary>
    /// <param name="sender">The StackPanel associated with the event. Inherits from Microsoft.UI.Xaml.FrameworkElement.</param>
    /// <param name="args">The event data for the tapped interaction.</param>
    private void Group_Tapped(object sender, TappedRoutedEventArgs args)
    {
        if (sender is FrameworkElement { DataContext: Group group })
            _vm.SelectGroupCommand.Execute(group);
    }

    /// <summary>
    ///     Handles expansion of a collapsed TreeView node and updates the view model accordingly.
    /// </summary>
    /// <param name="sender">The TreeView associated with the event. Inherits from Microsoft.UI.Xaml.Controls.Control.</param>
    /// <param name="args">The event data for the expanding node.</param>
    private void Group_Expanding(TreeView sender, TreeViewExpandingEventArgs args)
    {
        if (args.Item is not Group group) return;
        // A node that was collapsed and then expanded again, or one already opened by
        // ExpandGroupAsync, sends no second command.
        if (_alreadyExpandedGroups.Contains(group.ReferenceId)) return;
        _alreadyExpandedGroups.Add(group.ReferenceId);
        _vm.ExpandGroupCommand.Execute(group);
    }

    /// <summary>
    ///     Triggered when the selection in the Group by Filter ListView changes, updating the grouping query selection.
    /// </summary>
    /// <param name="sender">The ListView control for grouping filters. Inherits from Microsoft.UI.Xaml.Controls.ListView.</param>
    /// <param name="args">The event data containing the newly selected filter item.</param>
    private void GroupByFilter_SelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Selection changes that only remove items, such as a cleared selection, carry no group to
        // select.
        if (args.AddedItems.Count <= 0) return;

        // Only the first added item is used.
        if (args.AddedItems[0] is Group selectedGroupByFilter)
            _vm.SelectGroupByFilterCommand.Execute(selectedGroupByFilter);
    }

    /// <summary>
    ///     Expands the tree nodes along the provided path to reveal the desired group and scrolls the selected group into view.
    /// </summary>
    /// <param name="groupPath">
    ///     A list of Group objects representing an ordered path from root to target group to be
    ///     expanded.
    /// </param>
    private async void ExpandToGroupPathAsync(List<Group> groupPath)
    {
        // Sequentially expand tree nodes until reaching the target group.
        foreach (var group in groupPath) await ExpandGroupAsync(group);
    }

    /// <summary>
    ///     Expands a Group's Tree node and scroll it into view.
    /// </summary>
    /// <param name="group">Target group to expand in TreeView.</param>
    private async Task ExpandGroupAsync(Group group)
    {
        // Forces a layout pass and waits so that children added by the previous step of the path
        // have containers. ContainerFromItem returns null for unrealized items, and this step is
        // then skipped silently.
        GroupTree!.UpdateLayout();
        // Wait a little to ensure UI rendering is complete.
        await Task.Delay(50);
        // Get visual node container for the group.
        if (GroupTree.ContainerFromItem(group) is not TreeViewItem tvi)
            return;
        // The id is recorded so that a later manual expansion does not re-run ExpandGroupCommand
        // for this group.
        tvi.IsExpanded = true;
        // The node's offset within the viewport plus the current offset gives its position in the
        // content. For example, 40 px below the top with an offset of 200 scrolls to 240, which
        // puts the node at the top.
        _alreadyExpandedGroups.Add(group.ReferenceId);
        // Bring it into view so layout updates properly.
        tvi.StartBringIntoView();
        // Ensure tree is redrawn before transform.
        GroupTree.UpdateLayout();
        // Transform node's position relative to scroll container.
        var transform = tvi.TransformToVisual(GroupContainer)
            .TransformPoint(new Windows.Foundation.Point(0, 0));
        // Scroll to make the item visible.
        GroupContainer!.ChangeView(
            null, // Keep horizontal position
            transform.Y + GroupContainer.VerticalOffset, // Move to item's vertical position
            null, // Keep the scroll zoom level
            true // Disable animation
        );
        // Give UI time to update.
        await Task.Delay(100);
    }

    /// <summary>
    ///     Scrolls the group container back to the top position.
    /// </summary>
    private void ScrollGroupContainerToTop()
    {
        // This three-argument overload leaves animation enabled, unlike the jump in
        // ExpandGroupAsync.
        GroupContainer!.ChangeView(0, 0, null); // Scroll to very top
    }
}
