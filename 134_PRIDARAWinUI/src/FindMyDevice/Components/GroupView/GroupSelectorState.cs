namespace PRIDARA.WinUI.FindMyDevice.Components.GroupView;

// Defining the possible states for the group selector checkbox

public enum GroupSelectorState
{
    None,                               // No devices are selected
    Immediate_All,                      // All devices in the group are selected
    Immediate_Some,                     // Some devices in the group are selected
    No_Immediate_All,                   // No devices in the group are selected, but All Device checkbox is enabled.
    No_Immediate_Some,                  // No devices in the group are selected, some of the sub-groups are All Device checkbox enabled.
    Only_Immediate                      // The group's own devices are selected, but none of its sub-groups are.
}
