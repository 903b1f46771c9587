/*
 * Builds installable package bytes for Android, Windows desktop, Linux and a Windows video agent
 * from one DataWrapper request, using a single PackageStudioServiceEngine held by the wrapper.
 * Every Create method follows the same path. Each entry of data.Binaries becomes a file entry
 * copied to a fixed per-platform folder. Install and uninstall command scripts are then built as
 * strings and appended as script entries, and a PackageProject with platform metadata is handed to
 * CreatePackage. No contents are encoded up front: each entry carries a supplier that wraps its
 * bytes in a new MemoryStream only when that supplier is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using Dratavo.PackageStudio;
using Dratavo.PackageStudio.Model;

namespace Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core
{
	public class EngineWrapper
	{
		/// <summary>
		/// Created with the wrapper and reused by all four Create methods, each of which ends by
		/// calling its CreatePackage.
		/// </summary>
		private readonly PackageStudioServiceEngine _engine = new PackageStudioServiceEngine();

        private const string _linuxWorkingPath = @"\temp\";
        /// <summary>
        /// Target folders written into each entry's Path. The Windows folder also appears as a
        /// literal string inside the Windows and video-agent scripts, so changing this constant
        /// leaves those scripts pointing at the old folder.
        /// </summary>
        private const string _windowsWorkingPath = @"\Program Files\DRATAVO\DorriRo\PackageTemp\";
        private const string _androidWorkingPath = @"%sdcard%\";
        /// <summary>
        /// Script entry names shared across platforms; each package includes at most one entry of
        /// each name.
        /// </summary>
        private const string _preInstallFileName = @"preinstall.cmd";
        private const string _preUninstallFileName = @"preuninstall.cmd";
        private const string _postInstallFileName = @"postinstall.cmd";


		/// <summary>
		/// Packs each APK with three command scripts that configure the agent, set up its
		/// permissions and start it, and remove its allowed-app entry at uninstall. Example: two
		/// APKs in Binaries give a FileList of five entries, the two APKs first.
		/// </summary>
		public byte[] CreateAndroidPackage(DataWrapper data)
		{
			// Binaries go in first and script entries are appended after them, so FileList keeps
			// that order.
			List<PackageFileMetadata> files = new List<PackageFileMetadata>();

			// Each iteration captures its own apk, so every supplier reads the bytes stored under
			// its own key.
			foreach (KeyValuePair<string, byte[]> apk in data.Binaries)
			{
				files.Add(new PackageFileMetadata
				{
					FileName = apk.Key,
					Flags = PackageFileFlags.ADD_FILE_TO_LOCATION,
					Path = _androidWorkingPath,
					Type = PackageFileTypes.ANDROID_APKFILE,
					FileContentsSupplier = (streamAction) =>
					{
						// A new stream per call lets the supplier be invoked more than once. The
						// stream is disposed as soon as the action returns, so the consumer must
						// finish reading inside streamAction.
						using var ms = new MemoryStream(apk.Value);
						streamAction.Invoke(ms);
					}
				});
			}

			// Pre-install text: the server-address line, then ProxyConfig verbatim on its own
			// line, then one rootcertN line per certificate, numbered from 1. Example: two
			// CertData entries give rootcert1 and rootcert2, while an empty CertData leaves a
			// trailing newline after ProxyConfig.
			string appCommands = @"writeprivateprofstring Dorriro serveraddresses " + data.AddressesList + Environment.NewLine +
				data.ProxyConfig + Environment.NewLine +
				string.Join(Environment.NewLine, data.CertData.Select((cert, index) => $@"writeprivateprofstring Dorriro rootcert{index + 1} {cert}"));

            // The parentheses end the conditional before the concatenation, so the shared block
            // after it is appended in both cases. With IncludeChatAgent set, the sabhalib package
            // gets battery optimization disabled and camera and audio permission granted. Without
            // it, that package has uninstall prevention disabled and is uninstalled, both directly
            // and through the insideagent prefix. The shared block removes and re-adds the dorriro
            // allowed-app entry with the same hex argument (the re-add marked AllowedAll), repeats
            // both steps through insideagent, grants background location, sleeps 3, disables
            // battery optimization and sends the start intent.
            string customCommand = (data.IncludeChatAgent ?
                @"batteryoptimize disable net.dratavo.sabhalib
afw_set_permission_grant_state net.dratavo.sabhalib CAMERA allow
afw_set_permission_grant_state net.dratavo.sabhalib RECORD_AUDIO allow" + Environment.NewLine :
                @"afw_prevent_uninstall net.dratavo.sabhalib disable
                                         uninstall net.dratavo.sabhalib
                                         insideagent afw_prevent_uninstall net.dratavo.sabhalib disable
                                         insideagent uninstall net.dratavo.sabhalib" + Environment.NewLine) +

       @"del_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5
add_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5 AllowedAll
insideagent del_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5
insideagent add_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5 AllowedAll
afw_set_permission_grant_state net.dratavo.dorriro android.permission.ACCESS_BACKGROUND_LOCATION allow
insideagent afw_set_permission_grant_state net.dratavo.dorriro android.permission.ACCESS_BACKGROUND_LOCATION allow
sleep 3
batteryoptimize disable net.dratavo.dorriro
sendintent -b ""intent://net.dratavo.dorriro#Intent;action=start;component=net.dratavo.dorriro/.receivers.ServiceCommandReceiver;end""";

			// Three script entries follow the binaries: appCommands as pre-install, customCommand
			// as post-install and a fixed allowed-app removal as pre-uninstall.
			files.AddRange(new[]
			{
				new PackageFileMetadata
				{
					FileName = _preInstallFileName,
					Flags = PackageFileFlags.ADD_TO_SCRIPTMANAGER,
					Path = _androidWorkingPath,
					Type = PackageFileTypes.NATIVE_PREINSTALLSCRIPT,
					FileContentsSupplier = (streamAction) =>
					{
						// The lambda captures the appCommands string, and its UTF-8 bytes are
						// produced anew each time the supplier runs.
						using var ms = new MemoryStream(Encoding.UTF8.GetBytes(appCommands));
						streamAction.Invoke(ms);
					}
				},
                new PackageFileMetadata
                {
                    FileName = _postInstallFileName,
                    Flags = PackageFileFlags.ADD_TO_SCRIPTMANAGER,
                    Path = _androidWorkingPath,
                    Type = PackageFileTypes.NATIVE_POSTINSTALLSCRIPT,
                    FileContentsSupplier = (streamAction) =>
					{
						// customCommand is encoded the same way, so both chat-agent variants are
						// carried in this one entry.
						using var ms = new MemoryStream(Encoding.UTF8.GetBytes(customCommand));
						streamAction.Invoke(ms);
					}
				},

				new PackageFileMetadata
				{
					FileName = _preUninstallFileName,
					Flags = PackageFileFlags.ADD_TO_SCRIPTMANAGER,
					Path = _androidWorkingPath,
					Type = PackageFileTypes.NATIVE_PREUNINSTALLSCRIPT,
					FileContentsSupplier = (streamAction) =>
					{
						// Removes the dorriro allowed-app entry directly and through insideagent.
						// It repeats verbatim the hex argument used in the post-install block, so
						// an edit to one belongs in the other as well.
						using var ms = new MemoryStream(Encoding.UTF8.GetBytes(@"del_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5
            insideagent del_allowed_app net.dratavo.dorriro 30820259308201C2A00302010202044CFFFE43300D06092A864886F70D01010505003071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E301E170D3130313230383231353330375A170D3335313230323231353330375A3071310B30090603550406130243413110300E060355040813074F6E746172696F311430120603550407130B4D6973736973736175676131123010060355040A1309534F544920496E632E31123010060355040B1309534F544920496E632E3112301006035504031309534F544920496E632E30819F300D06092A864886F70D010101050003818D003081890281810086813C80EA712D17C5DFF4B1C7908BFA34096F4AEDFC23DFE2676A3283392B2A2D73E68C49598C650F160BB7D99A6C42A9E1D707C157D5B8B217ECAD8003E43AF64B5DB58E7DD13C3DB893C106B64F34F8E3788056A3928381DE71DC1FA13EDB1A0FB5698E15F0FC0512EC6C2FA6272528AEFAAFC5C0F79677EE466B44F359C90203010001300D06092A864886F70D01010505000381810014981540551A498D3C21F60081E181AD67BEEBBEBD184DFE067A99E20E7D75D6F4880E685B3FE2E90C30BCF3E378FADC3FC7CCE3EBC4D48B67DAE75A8D94D7B1F248C86E9B31F8560C90AC3BCE2DF9BC1808F0F6A4C44E679A7D34B6A09D80104251680F75D8A1B19529B25879A5B948CF82E0D83960435FAC2A0F9C47291CD5"));
						streamAction.Invoke(ms);
					}
				},
			});

			// Only Comment, PackageName, WrapVersion and Version come from the request.
			// WrapVersion defaults to 1 and Version to "1.0" when null, and the remaining fields
			// are fixed Android values.
			PackageProject project = new PackageProject()
			{
				PackageInfo = new PackageMetadata
				{
					BuildVersion = 0,
					Comment = data.Comment,
					PackageVersion = new PackageVersion(PackageTypeFlags.KIOSK | PackageTypeFlags.SCRIPT | PackageTypeFlags.UNINSTALL_SCRIPT), //use all flags to avoid duplicate installation
					OEMName = "",
					OSVersion = "5.0-15.0",
					PersistMethod = 0,
					PackageName = data.PackageName,
					PackageFileName = "DorriRo.pcg",
					VendorName = "",
					PackageType = (ushort)PackageTypes.UNSPECIFIED,
					ProcessorName = "ALL",
					ProcessorType = (ushort)ProcessorTypes.ALL_OR_DONT_CARE,
					PlatformName = "Android",
					PlatformType = (PackagePlatformType)PlatformTypes.ANDROID_ALL,
					ShowPromptBeforeInstallation = false,
					PromptMessage = "Install package 'DorriRo' now?",
					PromptTimeout = 10,
					WrapVersion = data.WrapVersion ?? 1,
					Version = data.Version ?? "1.0",
				},
				FileList = files.ToArray(),
			};

			// The engine's result is returned unchanged as the package bytes.
			return _engine.CreatePackage(project);
		}

		/// <summary>
		/// Builds a script entry whose contents are the UTF-8 bytes of script, encoded again on
		/// each supplier call; quintessentialType selects the install or uninstall stage. The
		/// Windows, Linux and video-agent methods use this helper, while the Android method and the
		/// Linux uninstall entry build the same shape inline.
		/// </summary>
		private static PackageFileMetadata GetScriptFileMetadata(string fileName, string path, PackageFileTypes quintessentialType, string script)
		{
			return new PackageFileMetadata
			{
				FileName = fileName,
				Flags = PackageFileFlags.ADD_TO_SCRIPTMANAGER,
				Path = path,
				Type = quintessentialType,
				FileContentsSupplier = (streamAction) =>
				{
					using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(script)))
					{
						streamAction.Invoke(ms);
					}
				}
			};
		}

		/// <summary>
		/// Packs the Windows agent installers with scripts that write the server address, run the
		/// agent installer and, when one was packed, the chat agent installer. At uninstall the
		/// scripts run both uninstallers and then empty the staging folder.
		/// </summary>
		public byte[] CreateWindowsPackage(DataWrapper data)
        {
            // These stay empty when no binary name matches, and the scripts below then name the
            // working folder with nothing after it.
            string agentFileName = string.Empty;
            string chatAgentFileName = string.Empty;
            List<PackageFileMetadata> files = new List<PackageFileMetadata>();

            // data?.Binaries yields null rather than skipping when data is null, so foreach still
            // needs a non-null data.
            foreach (KeyValuePair<string, byte[]> exe in data?.Binaries)
            {
                // Every binary gets the same executable type whatever its name; only the name
                // checks below tell the agent from the chat agent.
                files.Add(new PackageFileMetadata
                {
                    FileName = exe.Key,
                    Flags = PackageFileFlags.ADD_FILE_TO_LOCATION,
                    Path = _windowsWorkingPath,
                    Type = PackageFileTypes.WINDOWS_SOTIAGENTEXE,
                    FileContentsSupplier = (streamAction) =>
                    {
                        using var ms = new MemoryStream(exe.Value);
                        streamAction.Invoke(ms);
                    }
                });

                // Get a DorriRo Agent file name for the Uninstallation script
                if (exe.Key.Contains("DorriRoWindowsAgent", StringComparison.OrdinalIgnoreCase))
                {
                    // If several names match, the last one enumerated wins. The chat check sits in
                    // an else branch, so a name containing both substrings is taken as the agent.
                    agentFileName = exe.Key;
                }
                else if (exe.Key.Contains("DorriRoWindowsChatAgent", StringComparison.OrdinalIgnoreCase))
                {
                    chatAgentFileName = exe.Key;
                }
            }
            // Unlike Android, no root-certificate lines are written here; ProxyConfig follows on
            // its own line.
            string winInstallScript = $@"writeprivateprofstring DorriRo serveraddresses " + data.AddressesList + Environment.NewLine +
                data.ProxyConfig;

            // Example: agent A.exe and chat C.exe give a leading newline and a start /wait line on
            // the quoted working-folder path with /q /a /install. A newline and the chat script
            // follow, and that script checks the OS version before running the quoted chat
            // installer.
            string customWinInstallScript = $@"{Environment.NewLine}start /wait ""{_windowsWorkingPath}{agentFileName}"" /q /a /install " +
                (string.IsNullOrEmpty(chatAgentFileName) ? string.Empty : $"{Environment.NewLine}{WindowsChatScripts.GetChatInstallScript($"\"{_windowsWorkingPath}{chatAgentFileName}\"")}");

            // Runs the agent uninstaller, then the chat uninstaller only when one was packed, then
            // deletes everything in the staging folder. The folder path is written as a literal
            // equal to _windowsWorkingPath. Unlike install, these lines have no start /wait
            // prefix.
            string customWinUninstallScript = $@"""{_windowsWorkingPath}{agentFileName}"" /q /a /uninstall" +
                (string.IsNullOrEmpty(chatAgentFileName) ? string.Empty : $@"{Environment.NewLine}""{_windowsWorkingPath}{chatAgentFileName}"" /q /a /uninstall") + Environment.NewLine +
                @"del ""\Program Files\DRATAVO\DorriRo\PackageTemp\*.*"" /f /q";


            // All three scripts go through the helper and are placed in the same working folder as
            // the binaries.
            files.AddRange(new[]
            {
                GetScriptFileMetadata(_preInstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_PREINSTALLSCRIPT, winInstallScript),
                GetScriptFileMetadata(_postInstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_POSTINSTALLSCRIPT, customWinInstallScript),
                GetScriptFileMetadata(_preUninstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_PREUNINSTALLSCRIPT, customWinUninstallScript),
            });

            // Same metadata as Android except the platform name and type and the
            // DorriRoWindows.pcg file name; a missing WrapVersion or Version falls back to 1 or
            // "1.0".
            PackageProject project = new PackageProject()
            {
                PackageInfo = new PackageMetadata
                {
                    BuildVersion = 0,
                    Comment = data?.Comment,
                    PackageVersion = new PackageVersion(PackageTypeFlags.KIOSK | PackageTypeFlags.SCRIPT | PackageTypeFlags.UNINSTALL_SCRIPT), //use all flags to avoid duplicate installation
					OEMName = "",
                    OSVersion = "5.0-15.0",
                    PersistMethod = 0,
                    PackageName = data?.PackageName,
                    PackageFileName = "DorriRoWindows.pcg",
                    VendorName = "",
                    PackageType = (ushort)PackageTypes.UNSPECIFIED,
                    ProcessorName = "ALL",
                    ProcessorType = (ushort)ProcessorTypes.ALL_OR_DONT_CARE,
                    PlatformName = "Windows Desktop",
                    PlatformType = (PackagePlatformType)PlatformTypes.WINDOWS_DESKTOP,
                    ShowPromptBeforeInstallation = false,
                    PromptMessage = "Install package 'DorriRo' now?",
                    PromptTimeout = 10,
                    WrapVersion = data?.WrapVersion ?? 1,
                    Version = data?.Version ?? "1.0",
                },
                FileList = files.ToArray(),
            };

            return _engine.CreatePackage(project);
        }

        /// <summary>
        /// Packs Debian packages into the temp folder. The pre-install script writes only the
        /// server address, the pre-uninstall script removes the dorriro.agent package through dpkg,
        /// and there is no post-install script.
        /// </summary>
        public byte[] CreateLinuxPackage(DataWrapper data)
        {
            List<PackageFileMetadata> files = new List<PackageFileMetadata>();

            foreach (KeyValuePair<string, byte[]> file in data?.Binaries)
            {
                // Every binary is typed as a deb file, whatever its extension.
                files.Add(new PackageFileMetadata
                {
                    FileName = file.Key,
                    Flags = PackageFileFlags.ADD_FILE_TO_LOCATION,
                    Path = _linuxWorkingPath,
                    Type = PackageFileTypes.LINUX_DEBFILE,
                    FileContentsSupplier = (streamAction) =>
                    {
                        using var ms = new MemoryStream(file.Value);
                        streamAction.Invoke(ms);
                    }
                });
            }

            // There are no proxy or certificate lines. If AddressesList is null, string
            // concatenation treats it as empty and the script ends after serveraddresses.
            string preInstallationScript = $@"writeprivateprofstring DorriRo serveraddresses " + data?.AddressesList;

            files.AddRange(new[]
            {
                GetScriptFileMetadata(_preInstallFileName, _linuxWorkingPath, PackageFileTypes.NATIVE_PREINSTALLSCRIPT, preInstallationScript),
                new PackageFileMetadata
                {
                    FileName = _preUninstallFileName,
                    Flags = PackageFileFlags.ADD_TO_SCRIPTMANAGER,
                    Path = _linuxWorkingPath,
                    Type = PackageFileTypes.NATIVE_PREUNINSTALLSCRIPT,
                    FileContentsSupplier = (streamAction) =>
                    {
                        // The u8 literal is already UTF-8, so no Encoding call is needed; ToArray
                        // makes the byte array that MemoryStream takes, afresh on each supplier
                        // call.
                        using var ms = new MemoryStream("shell dpkg --remove dorriro.agent"u8.ToArray());
                        streamAction.Invoke(ms);
                    }
                }
            });

            // Linux platform values and the DorriRoLinux.pcg file name; the OS version range
            // string is the same one the other packages use.
            PackageProject project = new PackageProject()
            {
                PackageInfo = new PackageMetadata
                {
                    BuildVersion = 0,
                    Comment = data?.Comment,
                    PackageVersion = new PackageVersion(PackageTypeFlags.KIOSK | PackageTypeFlags.SCRIPT | PackageTypeFlags.UNINSTALL_SCRIPT), //use all flags to avoid duplicate installation
					OEMName = "",
                    OSVersion = "5.0-15.0",
                    PersistMethod = 0,
                    PackageName = data?.PackageName,
                    PackageFileName = "DorriRoLinux.pcg",
                    VendorName = "",
                    PackageType = (ushort)PackageTypes.UNSPECIFIED,
                    ProcessorName = "ALL",
                    ProcessorType = (ushort)ProcessorTypes.ALL_OR_DONT_CARE,
                    PlatformName = "Linux",
                    PlatformType = (PackagePlatformType)PlatformTypes.LINUX_ALL,
                    ShowPromptBeforeInstallation = false,
                    PromptMessage = "Install package 'DorriRo' now?",
                    PromptTimeout = 10,
                    WrapVersion = data?.WrapVersion ?? 1,
                    Version = data?.Version ?? "1.0",
                },
                FileList = files.ToArray(),
            };

            return _engine.CreatePackage(project);
        }

        /// <summary>
        /// Packs the video agent setup. Pre-install creates its ProgramData folder and writes the
        /// server address and proxy into its config.ini. Post-install runs the setup with /quiet
        /// /install /norestart, and pre-uninstall runs it with /quiet /uninstall /norestart.
        /// </summary>
        public byte[] CreateXvaWindowsPackage(DataWrapper data)
        {
            string agentFileName = string.Empty;
            List<PackageFileMetadata> files = new List<PackageFileMetadata>();

            foreach (KeyValuePair<string, byte[]> exe in data?.Binaries)
            {
                files.Add(new PackageFileMetadata
                {
                    FileName = exe.Key,
                    Flags = PackageFileFlags.ADD_FILE_TO_LOCATION,
                    Path = _windowsWorkingPath,
                    Type = PackageFileTypes.WINDOWS_SOTIAGENTEXE,
                    FileContentsSupplier = (streamAction) =>
                    {
                        using var ms = new MemoryStream(exe.Value);
                        streamAction.Invoke(ms);
                    }
                });

                // Get a DorriRo Agent file name for the Uninstallation script
                if (exe.Key.Contains("SetupDratavoDorriRoVideoAgent", StringComparison.OrdinalIgnoreCase))
                {
                    // The last matching name wins; with no match, the install and uninstall lines
                    // quote the staging folder alone.
                    agentFileName = exe.Key;
                }
            }

            // The setup path in these scripts is a literal equal to _windowsWorkingPath, where the
            // binaries loop places the file. The config path sits under ProgramData, outside that
            // folder.
            var XvaScripts = new[]
			{
				GetScriptFileMetadata(_preInstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_PREINSTALLSCRIPT, @"mkdir " + @"C:\ProgramData\DRATAVO\DorriRo\XVA" + "\n" +
								@"writeprofstring ""C:\ProgramData\DRATAVO\DorriRo\XVA\config.ini"" Connection serveraddresses " + data.AddressesList + $@"{Environment.NewLine}" + data.ProxyConfig),
				GetScriptFileMetadata(_postInstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_POSTINSTALLSCRIPT, @"start /wait ""\Program Files\DRATAVO\DorriRo\PackageTemp\" + agentFileName + @""" /quiet /install /norestart"),
                GetScriptFileMetadata(_preUninstallFileName, _windowsWorkingPath, PackageFileTypes.NATIVE_PREUNINSTALLSCRIPT, @"start /wait ""\Program Files\DRATAVO\DorriRo\PackageTemp\" + agentFileName + @""" /quiet /uninstall /norestart"),
            };
			files.AddRange(XvaScripts);

            // Same platform values as the Windows agent package; only the prompt text and the
            // DorriRoVideoAgent.pcg file name differ.
            PackageProject project = new PackageProject()
            {
                PackageInfo = new PackageMetadata
                {
                    BuildVersion = 0,
                    Comment = data?.Comment,
                    PackageVersion = new PackageVersion(PackageTypeFlags.KIOSK | PackageTypeFlags.SCRIPT | PackageTypeFlags.UNINSTALL_SCRIPT), //use all flags to avoid duplicate installation
					OEMName = "",
                    OSVersion = "5.0-15.0",
                    PersistMethod = 0,
                    PackageName = data?.PackageName,
                    PackageFileName = "DorriRoVideoAgent.pcg",
                    VendorName = "",
                    PackageType = (ushort)PackageTypes.UNSPECIFIED,
                    ProcessorName = "ALL",
                    ProcessorType = (ushort)ProcessorTypes.ALL_OR_DONT_CARE,
                    PlatformName = "Windows Desktop",
                    PlatformType = (PackagePlatformType)PlatformTypes.WINDOWS_DESKTOP,
                    ShowPromptBeforeInstallation = false,
                    PromptMessage = "Install package 'DorriRo Video Agent' now?",
                    PromptTimeout = 10,
                    WrapVersion = data?.WrapVersion ?? 1,
                    Version = data?.Version ?? "1.0",
                },
                FileList = files.ToArray(),
            };

            return _engine.CreatePackage(project);
        }
	}
}
