using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Unity;

/// <summary>
/// Runs the admin utility's command line in a child process started by FrameworkCliTests
/// (DOTNET_STARTUP_HOOKS names this assembly; the runtime calls Initialize before Main). Does nothing
/// in a process started without the arguments variable.
/// </summary>
internal static class FrameworkCliStartupHook
{
    public const string ArgumentsVariable = "ADMIN_CLI_TEST_ARGS";
    public const string ConfigVariable = "ADMIN_CLI_TEST_CONFIG";

    public static void Run()
    {
        var args = Environment.GetEnvironmentVariable(ArgumentsVariable);
        if (args == null)
        {
            return;
        }

        // The utility's own config file is the one ConfigurationManager reads for the process.
        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Environment.GetEnvironmentVariable(ConfigVariable));
        // As the program's App.OnStartup does before handling the arguments.
        ContainerLocator.CurrentContainer = new UnityContainer();
        CliHelper.HandleCommandLineParameters(args.Split('\n'));
    }
}

/// <summary>The startup hook type the runtime looks for: no namespace, static Initialize.</summary>
internal static class StartupHook
{
    public static void Initialize() => FrameworkCliStartupHook.Run();
}
