/*
 * Hidden switch on the bottom panel. Seven left clicks on the logo within ten seconds toggle the
 * Experimental app setting in the executable's configuration file, show a message naming the new
 * state and restart the application.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dratavo.DorriRo.Utility.Admin.Application.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Application.UserControls
{
    /// <summary>
    /// Interaction logic for BottomPanelControl.xaml
    /// </summary>
    public partial class BottomPanelControl
    {
        private static readonly TimeSpan MaxTimeElapsedToEnable = TimeSpan.FromSeconds(10);

        private int expTimeCounter;

        private DateTime expTimeStart = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="BottomPanelControl"/> class.
        /// </summary>
        public BottomPanelControl()
        {
            this.InitializeComponent();
        }

        private void ImgLogoMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The ten-second window runs from the first click of a series, not between clicks.
            // Clicks at 0, 1, 2, 3, 4, 5 and 6 s switch on the seventh, while a click 11 s after
            // the first starts a new series and counts as its first.
            if (this.expTimeCounter == 0)
            {
                this.expTimeStart = DateTime.Now;
            }
            else if (DateTime.Now - this.expTimeStart > MaxTimeElapsedToEnable)
            {
                this.expTimeCounter = 0;
                this.expTimeStart = DateTime.Now;
            }

            this.expTimeCounter++;

            if (this.expTimeCounter >= 7)
            {
                this.SwitchExperimentalMode();
                this.expTimeCounter = 0;
            }
        }

        private void SwitchExperimentalMode()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A missing key becomes True; otherwise exactly True becomes False and any other
            // value, such as true or empty, becomes True.
            if (config.AppSettings.Settings["Experimental"] == null)
            {
                config.AppSettings.Settings.Add("Experimental", "True");
            }
            else
            {
                var expSettingValue = config.AppSettings.Settings["Experimental"].Value;
                config.AppSettings.Settings["Experimental"].Value = 
                    expSettingValue == "True" ? "False" : "True";
            }

            config.Save(ConfigurationSaveMode.Modified);
            // RefreshSection makes later ConfigurationManager.AppSettings reads pick up the saved
            // file instead of the cached section.
            ConfigurationManager.RefreshSection("appSettings");
            var expSettingName = config.AppSettings.Settings["Experimental"].Value == "True"
                ? Properties.Resources.Enabled
                : Properties.Resources.Disabled;
            
            MessageBox.Show(
                string.Format(Properties.Resources.ExperimentalMode_Message, expSettingName),
                Properties.Resources.ExperimentalMode_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
           
            // Restart launches a new instance and Shutdown ends this one.
            System.Windows.Forms.Application.Restart();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
