/*
 * Picks a container style for list items: device items whose IsHunted equals 1 get HuntedStyle,
 * and every other item gets NormalStyle.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using PRIDARA.WinUI.FindMyDevice.Pages.AddDevice;

namespace PRIDARA.WinUI.FindMyDevice.Helpers;

public class ListViewStyleSelector : StyleSelector
{
    public Style NormalStyle { get; set; } = default!;

    public Style HuntedStyle { get; set; } = default!;

    protected override Style SelectStyleCore(object item, DependencyObject container)
    {
        if (item is DeviceItem deviceItem && deviceItem.IsHunted == 1)
        {
            // If the chosen style property was never set, the base selector's choice is used
            // instead.
            return HuntedStyle ?? base.SelectStyleCore(item, container);
        }

        return NormalStyle ?? base.SelectStyleCore(item, container);
    }
}
