/*
 * Two one-way XAML converters. The first turns a proximity key into a brush from the application
 * resources, and the second turns any resource key into its text. Both throw from ConvertBack, so
 * they suit only one-way bindings.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace PRIDARA.WinUI.FindMyDevice.Helpers.Converters;

internal class ProximityToBrushConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        // Non-string values, null included, get the distant brush, the same result as any unknown
        // key.
        if (value is not string textValue)
        {
            return (SolidColorBrush)Application.Current.Resources["fmd_distant"];
        }

        // The bound value must be the untranslated key, not its displayed text. For example,
        // fd_close yields the fmd_close_green brush, while the text that key displays would fall
        // to the default distant brush.
        return textValue switch
        {
            "fd_missing_device" => (SolidColorBrush)Application.Current.Resources["fmd_lost_red"],
            "fd_very_close" => (SolidColorBrush)Application.Current.Resources["fmd_veryclose_green"],
            "fd_close" => (SolidColorBrush)Application.Current.Resources["fmd_close_green"],
            "fd_distant" => (SolidColorBrush)Application.Current.Resources["fmd_distant"],
            _ => (SolidColorBrush)Application.Current.Resources["fmd_distant"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}

internal class ResourceStringConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, string language)
    {
        // Anything that is not a string, null included, shows as empty text instead of failing.
        if (value is string stringValue)
        {
            return App.Services.GetRequiredService<PRIDARA.WinUI.Helpers.ResourceManager>().Get(stringValue);
        }

        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
