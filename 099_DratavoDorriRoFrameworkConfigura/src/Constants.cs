/*
 * Holds the default storage folder path, with %PROGRAMDATA% left unexpanded.
 */
namespace Dratavo.DorriRo.Framework.Configuration
{
    public static class Constants
    {
        public const string DefaultStorageFolder = @"%PROGRAMDATA%\DRATAVO\DorriRo\";
    }
}
