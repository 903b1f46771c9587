#nullable enable
using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public class CallParticipantData
{
    public Guid CallId { get; set; }

    public Guid ConnectionId { get; set; }

    public Int32? Status { get; set; }

    public DateTime JoinTime { get; set; }
}
