using System.IO;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    /*
     * Class for backward compatibility
     * In the .Net Core app Id of the service application is 'name'.exe of the service, and the service config file is named 'name'.dll.config.
     * To open the service configuration we have to find the service name and then try to find 'name'.exe.config or 'name'.dll.config according to the Id of the service.
     * So this class will do this job. It will check if the config file exists. If not then searches config file with the id-based name.
     */

    public class ConfigFileFinder
    {
        // Gets the service id based on the servicePath and finds the config file
        public static string GetConfigPath(string servicePath)
        {
            // A path not ending in ".exe" gets ".config" appended and is returned without checking
            // that the file exists.
            string originalConfigPath = servicePath + ".config";

            // The config file may be named either "key.exe.config" or "key.dll.config".
            // So we have to try out both of them
            if (servicePath.EndsWith(".exe") && !File.Exists(originalConfigPath))
            {
                // Strips the ".exe" suffix, so "svc.exe" becomes "svc.dll.config".
                string altConfigPath = servicePath[..^".exe".Length] + ".dll.config";

                // Reached only when the ".exe.config" file is absent, so that name wins when both
                // exist.
                if (!File.Exists(altConfigPath))
                {
                    throw new FileNotFoundException($"At least one of the two possible config files must exists: {originalConfigPath} OR {altConfigPath}");
                }

                originalConfigPath = altConfigPath;
            }

            return originalConfigPath;
        }
    }
}
