/*
 * Sets the Serilog default minimum level in up to three JSON settings files: the service's
 * appsettings.json beside the entry assembly, then UI and tray files located relative to it. Each
 * existing file is parsed, its Serilog.MinimumLevel.Default token is replaced when present, and
 * the whole document is written back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MediatR;

namespace Application.Core.PridaraBus;

public record SetLogLevelCommand(string Level) : IRequest;

internal class SetLogLevelCommandHandler : IRequestHandler<SetLogLevelCommand>
{
	public async Task Handle(SetLogLevelCommand request, CancellationToken token)
	{
		var execPath = Assembly.GetEntryAssembly();
		if (execPath is null)
			return;

		// Location is the assembly file's path, so the ".." step drops the file name and resolves
		// to its directory.
		var serviceJsonPath = Path.GetFullPath(Path.Combine(execPath.Location, "..", "appsettings.json"));
		await ModifyLogLevel(serviceJsonPath, request.Level);

		// Starting from the appsettings.json path, the first ".." yields its directory and the
		// second that directory's parent, which holds the UI folder.
		var uiJsonPath = Path.GetFullPath(Path.Combine([serviceJsonPath, "..", "..", "UI", "PRIDARA.WinUI.json"]));
		await ModifyLogLevel(uiJsonPath, request.Level);

		var trayJsonPath = Path.GetFullPath(Path.Combine([serviceJsonPath, "..", "..", "NotifyIconApp", "PRIDARA.WinTray.json"]));
		await ModifyLogLevel(trayJsonPath, request.Level);
	}

	private static async Task ModifyLogLevel(string jsonPath, string level)
	{
		//we don't throw here because it can be missing for the ui and tray util
		if(!File.Exists(jsonPath))
			return;

		JObject serviceConf;
		await using (var fs = new FileStream(jsonPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		using (var reader = new StreamReader(fs))
			serviceConf = JObject.Parse(await reader.ReadToEndAsync());

		var logLevel = serviceConf.SelectToken("Serilog.MinimumLevel.Default");

		logLevel?.Replace(level);

		// The file is rewritten even when the token was absent, with the JObject's own formatting.
		await using var wfs = new FileStream(jsonPath, FileMode.Truncate, FileAccess.Write, FileShare.Read);
		await using var writer = new StreamWriter(wfs);
		await writer.WriteAsync(serviceConf.ToString());
	}
}
