/*
 * Chooses Windows or SQL Server sign-in, and each value carries a Description text.
 */
using System.ComponentModel;

namespace Dratavo.DorriRo.Framework.Core
{
    public enum ServerAuthenticationMode
    {
        [Description("Windows authentication mode.")]
        Windows = 0,

        [Description("SQL Server user name and password pairs.")]
        SqlServer = 1,

        ServerAuthentication = 2
    }
}
