using System;

using Prism.Commands;

using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    /// <summary>
    ///   ViewModel for the Change Certificate Window.
    /// </summary>
    [ExportViewModel]
    public class ChangeCertificateWindowViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// None is the value read when the window closes without any button being pressed, so
        /// callers can tell a dismissal apart from a real choice.
        /// </summary>
        private ChangeCertificateMode _changeMode = ChangeCertificateMode.None;

        /// <summary>
        ///   Initializes a new instance of the <see cref="ChangeCertificateWindowViewModel"/> class.
        /// </summary>
        public ChangeCertificateWindowViewModel()
        {
            // Each button records a different mode through the same handler, so the mode is always
            // set before the window is asked to close.
            ImportButtonCommand = new DelegateCommand(
                () => { OnButtonPressed(ChangeCertificateMode.ImportFromFile); });

            SelectButtonCommand = new DelegateCommand(
                () => { OnButtonPressed(ChangeCertificateMode.SelectFromLocalStore); });

            GenerateButtonCommand = new DelegateCommand(() =>
                { OnButtonPressed(ChangeCertificateMode.GenerateNew); });
        }

        /// <summary>
        ///   Gets or sets the value of Change Mode.
        /// </summary>
        public ChangeCertificateMode ChangeMode
        {
            get => _changeMode;

            set => _changeMode = value;
        }

        /// <summary>
        /// Gets the button command for import.
        /// </summary>
        public DelegateCommandBase ImportButtonCommand { get; }

        /// <summary>
        /// Gets the button command for selecting from the local store.
        /// </summary>
        public DelegateCommandBase SelectButtonCommand { get; }

        /// <summary>
        /// Gets the button command for generating a new certificate.
        /// </summary>
        public DelegateCommandBase GenerateButtonCommand { get; }

        /// <summary>
        /// Gets or sets the action to close the current window.
        /// </summary>
        public Action CloseCurrentWindow { get; set; }

        /// <summary>
        /// Dispose object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes object.
        /// </summary>
        /// <param name="disposing"> flag indicates to fgraceful dispose object.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        ///   Sets the change mode.
        /// </summary>
        /// <param name="mode">
        ///   Change mode selected.
        /// </param>
        private void OnButtonPressed(ChangeCertificateMode mode)
        {
            // The mode is stored before the close action runs, because whoever reads ChangeMode
            // after the window closes needs the choice already in place.
            _changeMode = mode;

            // When no close action has been assigned, the mode is still recorded and the window
            // simply stays open.
            CloseCurrentWindow?.Invoke();
        }
    }
}
