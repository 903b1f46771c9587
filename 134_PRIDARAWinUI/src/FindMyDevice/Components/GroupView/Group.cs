/*
 * A device-group tree node, read from JSON with server-supplied fields, plus observable selection
 * state that the view model changes. Its Children collection is what the view model fills as the
 * tree is expanded.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PRIDARA.WinUI.FindMyDevice.Components.GroupView;

public partial class Group : ObservableObject
{
    [JsonPropertyName("referenceId")]
    public string ReferenceId { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("parentId")]
    public string ParentId { get; set; }

    [JsonPropertyName("path")]
    public string Path { get; set; } = string.Empty;

    [JsonPropertyName("chCnt")]
    public int ChildrenCount { get; set; }

    [ObservableProperty]
    private GroupSelectorState _state;

    [ObservableProperty]
    private bool _isDevicesSelected;

    /// <summary>
    /// While children are not loaded yet, this holds a single null entry that serves as a loading
    /// placeholder.
    /// </summary>
    public ObservableCollection<Group> Children { get; set; } = [];
}
