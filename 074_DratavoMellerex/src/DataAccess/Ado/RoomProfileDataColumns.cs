using System.CodeDom.Compiler;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.DataAccess;
using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156"), Flags()]
public enum RoomProfileDataColumns : long
{
    All = -1L,
    None = 0L,
    Id = 1L,
    Name = 2L,
    AllowPublicJoin = 4L,
    ExpirationTime = 8L,
}
