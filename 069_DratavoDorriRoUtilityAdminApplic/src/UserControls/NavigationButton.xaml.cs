using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Dratavo.DorriRo.Utility.Admin.Application.UserControls
{
    /// <summary>
    /// Interaction logic for NavigationButton.xaml
    /// </summary>
    public partial class NavigationButton
    {
        /// <summary>
        /// The property is registered as "IsChecked" while the field is named CheckedProperty;
        /// bindings use the registered name.
        /// </summary>
        public static readonly DependencyProperty CheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(NavigationButton), new UIPropertyMetadata(false));
        public static readonly DependencyProperty TargetViewIdProperty = DependencyProperty.Register("TargetViewId", typeof(string), typeof(NavigationButton));
        public static readonly DependencyProperty TargetViewNameProperty = DependencyProperty.Register("TargetViewName", typeof(string), typeof(NavigationButton));

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationButton"/> class.
        /// </summary>
        public NavigationButton()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// gets or sets the checked property value.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool) this.GetValue(CheckedProperty); }
            set { this.SetValue(CheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the target view id.
        /// </summary>
        public string TargetViewId
        {
            get { return (string)this.GetValue(TargetViewIdProperty); }
            set { this.SetValue(TargetViewIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the target view.
        /// </summary>
        public string TargetViewName
        {
            get { return (string)this.GetValue(TargetViewNameProperty); }
            set { this.SetValue(TargetViewNameProperty, value); }
        }
    }
}
