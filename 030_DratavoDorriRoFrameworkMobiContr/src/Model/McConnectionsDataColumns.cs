using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    [GeneratedCode("NG Code Generator", "1.0")]
    [Flags]
    public enum McConnectionsDataColumns : long
    {
        All = -1,
        None = 0,
        Id = 1 << 0,
        IsDefault = 1 << 1,
        ConnectionName = 1 << 2,
        AccessUrl = 1 << 3,
        LocalAccessUrl = 1 << 4,
        ClientId = 1 << 5,
        ClientSecret = 1 << 6,
        GrantType = 1 << 7,
        Issuer = 1 << 8,
        Aliases = 1 << 9,
        McVersion = 1 << 10,
    }
}
