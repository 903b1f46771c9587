using System;

using Prism.Commands;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    /// <summary>
    /// ViewModel for the Generate new certificate Window.
    /// </summary>
    [ExportViewModel]
    public class GenerateNewCertificateWindowViewModel : BaseViewModel, IDisposable
    {
        private string _hosts;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateNewCertificateWindowViewModel"/> class.
        /// </summary>
        public GenerateNewCertificateWindowViewModel()
        {
            // Stays false unless OK is pressed, so closing the window any other way reads as a
            // cancel even if Hosts has text.
            IsOkButtonClicked = false;
            OkButtonCommand = new DelegateCommand(SaveHostsList);
        }

        /// <summary>
        ///  Gets a value indicating whether the OK button is clicked.
        /// </summary>
        public bool IsOkButtonClicked { get; private set; }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public string Hosts
        {
            get => _hosts;

            set
            {
                _hosts = value;

                NotifyPropertyChanged(nameof(Hosts));
            }
        }

        /// <summary>
        ///  Gets the button command for OK.
        /// </summary>
        public DelegateCommandBase OkButtonCommand { get; }

        /// <summary>
        ///   Gets or sets the action to close the current window.
        /// </summary>
        public Action CloseCurrentWindow { get; set; }

        /// <summary>
        /// Dispose object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes object.
        /// </summary>
        /// <param name="disposing">flag indicates to grecefully dispose object.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Save Hosts.
        /// </summary>
        private void SaveHostsList()
        {
            // A null Hosts becomes an empty string, so after OK the caller never gets null,
            // although it can still get an empty list.
            Hosts ??= string.Empty;

            // This is set before the window closes, so a close handler that reads it already sees
            // true.
            IsOkButtonClicked = true;

            if (CloseCurrentWindow != null)
            {
                CloseCurrentWindow.Invoke();
            }
        }
    }
}
