/*
 * Holds an API client ID and secret for a credentials window and offers commands that copy either
 * one to the clipboard. The values can only be set together through SetCredentials, which raises
 * change notifications for both so bound views refresh.
 */
using System;
using System.Windows;
using Prism.Commands;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    [ExportViewModel]
    public class ApiClientCredentialsWindowViewModel : BaseViewModel, IDisposable
    {
        public ApiClientCredentialsWindowViewModel()
        {
            // The lambdas read the properties when they run, so they copy whatever SetCredentials
            // stored last; before the first call both values are null.
            CopyApiClientIdCommand = new DelegateCommand(() => CopyStringToClipboard(ApiClientId));
            CopyApiClientSecretCommand = new DelegateCommand(() => CopyStringToClipboard(ApiClientSecret));
        }

        public void SetCredentials(string clientId, string clientSecret)
        {
            ApiClientId = clientId;
            ApiClientSecret = clientSecret;

            NotifyPropertyChanged(nameof(ApiClientId));
            NotifyPropertyChanged(nameof(ApiClientSecret));
        }

        public string ApiClientId { get; private set; }
        public string ApiClientSecret { get; private set; }

        public DelegateCommandBase CopyApiClientIdCommand { get; }
        public DelegateCommandBase CopyApiClientSecretCommand { get; }

        private void CopyStringToClipboard(string s)
        {
            Clipboard.SetText(s);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds nothing to release here; subclasses override it to add cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
