using System;
using System.CodeDom.Compiler;
using System.Data.Common;
using Microsoft.Data.SqlClient;

#nullable disable

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [Flags]
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public enum ChatProfileDataColumns : long
    {
        All = -1,
        None = 0,
        Id = 1,
        Name = 2,
        SilentInvite = 4,
        InitOnRoomCreation = 8,
    }
}
