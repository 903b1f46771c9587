using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess
{
    [Flags]
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public enum SettingsDataColumns : long
    {
        All = -1L,
        None = 0L,
        Name = 1L,
        Value = 2L
    }
}
