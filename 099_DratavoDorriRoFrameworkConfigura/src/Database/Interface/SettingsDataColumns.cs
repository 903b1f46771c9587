using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    [Flags]
    [GeneratedCode("NG Code Generator", "1.0")]
    public enum SettingsDataColumns : long
    {
        All = -1,
        None = 0,
        UserInfoPublicId = 1,
        GroupId = 2,
        UserInfoId = 4,
        Name = 8,
        Data = 16
    }
}
