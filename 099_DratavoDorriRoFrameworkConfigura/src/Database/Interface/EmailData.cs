/*
 * Holds a name and data string pair, returned in collections by
 * IConfigurationProvider.UpdateEmail.
 */
namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    public class EmailData
    {
        public string Name { get; set; }

        public string Data { get; set; }
    }
}
