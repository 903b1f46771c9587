/*
 * Names a single permission as a string and holds no other error details.
 */
namespace Dratavo.DorriRo.Framework.Security
{
    public class PermissionError
    {
        public string Permission { get; set; }
    }
}
