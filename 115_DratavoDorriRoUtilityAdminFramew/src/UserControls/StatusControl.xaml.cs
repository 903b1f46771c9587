/*
 * Reusable status display exposing three bindable dependency properties, a display name, a
 * StatusInfo object and a warning-icon flag, that callers can set or bind; it holds no logic of
 * its own beyond storing these values.
 */
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dratavo.DorriRo.Utility.Admin.Framework.UserControls
{
    public partial class StatusControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so changes trigger no callback and the default value is
        /// null.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
            "DisplayName",
            typeof(string),
            typeof(StatusControl));

        public static readonly DependencyProperty StatusInfoProperty = DependencyProperty.Register(
            "StatusInfo",
            typeof(StatusInfo),
            typeof(StatusControl));

        /// <summary>
        /// No default is given, so the flag reads false until set.
        /// </summary>
        public static readonly DependencyProperty UseWarningIconProperty = DependencyProperty.Register(
            "UseWarningIcon",
            typeof(bool),
            typeof(StatusControl));

        public string DisplayName
        {
            get => (string)GetValue(DisplayNameProperty);
            set => SetValue(DisplayNameProperty, value);
        }

        public StatusInfo StatusInfo
        {
            get => (StatusInfo)GetValue(StatusInfoProperty);
            set => SetValue(StatusInfoProperty, value);
        }

        public bool UseWarningIcon
        {
            get => (bool)GetValue(UseWarningIconProperty);
            set => SetValue(UseWarningIconProperty, value);
        }

        public StatusControl()
        {
            InitializeComponent();
        }
    }
}
