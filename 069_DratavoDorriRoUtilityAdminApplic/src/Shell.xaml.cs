/*
 * Main window: sets a new ShellViewModel as its data context and, when the window starts closing,
 * publishes OnApplicationCloseEvent with true through the injected event aggregator.
 */
using System.ComponentModel;
using System.Windows;

using Prism.Events;

using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Application.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Application
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell
    {
        private readonly IEventAggregator eventAggregator;

        public Shell(IEventAggregator eventAggregator)
        {
            this.InitializeComponent();
            this.DataContext = new ShellViewModel();
            this.Closing += this.ShellClosing;
            this.eventAggregator = eventAggregator;
        }

        private void ShellClosing(object sender, CancelEventArgs e)
        {
            this.eventAggregator.GetEvent<OnApplicationCloseEvent>().Publish(true);
        }
    }
}
