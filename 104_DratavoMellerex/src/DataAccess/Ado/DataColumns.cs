using System.CodeDom.Compiler;

// ReSharper disable once CheckNamespace

namespace Dratavo.Mellerex.DataAccess.Ado;

[Flags]
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public enum CallDataColumns : long
{
    All = -1,
    None = 0,
    Id = 1,
    RoomId = 2,
    StartTime = 4,
    EndTime = 8,
    Status = 16,
    EstablishedTime = 32,
}

[Flags]
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public enum CallParticipantDataColumns : long
{
    All = -1,
    None = 0,
    CallId = 1,
    ConnectionId = 2,
    Status = 4,
}

[Flags]
[GeneratedCode("NG Code Generator", "1.0")]
public enum CallParticipantMediaStateDataColumns : long
{
    All = -1,
    None = 0,
    CallId = 1,
    ConnectionId = 2,
    MediaState = 4,
}

[Flags]
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public enum CallProfileDataColumns : long
{
    All = -1,
    None = 0,
    Id = 1,
    Name = 2,
    SilentInvite = 4,
    InitOnRoomCreation = 8,
    CallType = 16,
}
