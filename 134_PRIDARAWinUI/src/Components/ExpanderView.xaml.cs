/*
 * Defines a user control exposing a header string, a sequence of InfoMap items and an expanded
 * flag as dependency properties. Each wrapper property reads and writes only through GetValue and
 * SetValue, so values from bindings, styles or code all land in the same property store.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using PRIDARA.WinUI.Helpers;


namespace PRIDARA.WinUI.Components
{
    public sealed partial class ExpanderView : UserControl
    {
        /// <summary>
        /// Registered under the name Header with a null default; that string must match the wrapper
        /// property's name for markup bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty HEADER_PROPERTY =
                                                  DependencyProperty.Register("Header", typeof(string), typeof(ExpanderView), new PropertyMetadata(null));

        public string Header
        {
            get
            {
                return (string)GetValue(HEADER_PROPERTY);
            }
            set
            {
                SetValue(HEADER_PROPERTY, value);
            }
        }

        /// <summary>
        /// Null by default, and no change callback is registered, so assigning a new sequence runs
        /// no code in this class.
        /// </summary>
        public static readonly DependencyProperty ITEMS_SOURCE_PROPERTY =
                                                  DependencyProperty.Register("ItemsSource", typeof(IEnumerable<InfoMap>), typeof(ExpanderView), new PropertyMetadata(null));

        public IEnumerable<InfoMap> ItemsSource
        {
            get
            {
                return (IEnumerable<InfoMap>)GetValue(ITEMS_SOURCE_PROPERTY);
            }
            set
            {
                SetValue(ITEMS_SOURCE_PROPERTY, value);
            }
        }

        /// <summary>
        /// Defaults to false, so IsExpanded reads false until a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty IS_EXPANDED_PROPERTY =
                                                  DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpanderView), new PropertyMetadata(false));

        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IS_EXPANDED_PROPERTY);
            }
            set
            {
                SetValue(IS_EXPANDED_PROPERTY, value);
            }
        }

        public ExpanderView()
        {
            InitializeComponent();
        }
    }
}
