/*
 * Page view model that shows the installation ID and the application version and copies either one
 * to the clipboard. Both values are computed once in the constructor and never refreshed.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
	[ExportViewModel]
	public class AboutViewModel : PageViewModel
	{
		private readonly string _installationId;
		private readonly string _version;

		public AboutViewModel(IEventAggregator eventAggregator)
			: base(eventAggregator)
		{
			// Any error while reading the ID becomes display text, so the page still constructs;
			// the copy command then copies that error message.
			_installationId = GetInstallationId();
			_version = "20" + GetAppVersion();

			CopyInstallationIdCommand = new DelegateCommand(() => CopyStringToClipboard(_installationId));
			CopyVersionCommand = new DelegateCommand(() => CopyStringToClipboard(_version));
		}

		public string InstallationId => _installationId;
		public string Version => _version;

		public DelegateCommandBase CopyInstallationIdCommand { get; }
		public DelegateCommandBase CopyVersionCommand { get; }

		private string GetInstallationId()
		{
			try
			{
				var configurationManager = new ConfigurationManager();
				var connectionString = configurationManager.GetConnectionString("SystemDatabaseConnection");
				var installationId = DorriRoDataProvider.GetInstallationId(connectionString);
				return installationId;
			}
			catch(Exception ex)
			{
				return "Failed to read installation ID: "+ex.Message;
			}
		}

		private string GetAppVersion()
		{
			// Falls back to the executing assembly when GetEntryAssembly returns null.
			var asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); // if service is null use admin assembly
			var ver = FileVersionInfo.GetVersionInfo(asm.Location);
			return ver.FileVersion!;
		}

		private void CopyStringToClipboard(string s)
		{
			Clipboard.SetText(s);
		}
	}
}
