using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using PRIDARA.WinUI.FindMyDevice.Components.GroupView;

namespace PRIDARA.WinUI.FindMyDevice.Helpers.Converters
{
    /// <summary>
    /// Class to convert the enumerated GroupSelectorState into an icon stored in the Application resources
    /// </summary>
    internal class GroupStateToIcon : IValueConverter
    {
        /// <summary>
        /// Converts the GroupSelectorState into an icon for the UI
        /// </summary>
        /// <param name="value">Should be a GroupSelectorState otherwise returns the "No_Group" icon</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="language">Not used</param>
        /// <returns>An ImageSource</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is GroupSelectorState s)
            {
                var iconsource = s switch
                {
                    GroupSelectorState.Immediate_All => Application.Current.Resources["Immediate_All"] as ImageSource,
                    GroupSelectorState.Immediate_Some => Application.Current.Resources["Immediate_Some"] as
                        ImageSource,
                    GroupSelectorState.No_Immediate_All => Application.Current.Resources["No_Immediate_All"] as
                        ImageSource,
                    GroupSelectorState.No_Immediate_Some => Application.Current.Resources["No_Immediate_Some"] as
                        ImageSource,
                    GroupSelectorState.Only_Immediate => Application.Current.Resources["Only_Immediate"] as ImageSource,
                    _ => Application.Current.Resources["No_Group"] as ImageSource
                };
                return iconsource;
            }

            return Application.Current.Resources["No_Group"] as ImageSource;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
