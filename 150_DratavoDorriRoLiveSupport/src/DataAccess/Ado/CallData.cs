#nullable enable
using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public class CallData
{
    public Guid Id { get; set; }

    public Guid RoomId { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public DateTime? EstablishedTime { get; set; }

    public Int32? Status { get; set; }

    public Guid OwnerId { get; set; }
}
